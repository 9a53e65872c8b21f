/*
 * Checks two thread helpers: ThreadQueue, whose named workers run queued delegates and report
 * failures through an event, and the CLR pool controller, whose counts must agree with the managed
 * ThreadPool.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Solveto.Threading;
using Solveto.Win32;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	public class ThreadingTests
	{
		[Fact]
		public void ThreadQueueRunsJobsOnItsWorkersAndReportsErrors()
		{
			ThreadQueue queue = new ThreadQueue(3, "q{0}");
			queue.IsBackground = true;
			List<string> names = new List<string>();
			List<Exception> errors = new List<Exception>();
			// Eleven signals are needed: one from each of the ten jobs and one from the error
			// handler for the failing job.
			CountdownEvent done = new CountdownEvent(11);
			queue.ThreadException += (s, e) => { lock (errors) errors.Add(e.Exception); done.Signal(); };
			Action<int> job = n => { lock (names) names.Add(n + "@" + Thread.CurrentThread.Name); done.Signal(); };
			for (int i = 0; i < 10; i++)
				queue.Enqueue(job, i);
			queue.Enqueue(new Action(() => { throw new InvalidOperationException(); }));
			Assert.True(done.Wait(10000));
			Assert.Equal(10, names.Count);
			// Worker names come from the "q{0}" pattern with indexes 0 to 2, one for each of the
			// three workers.
			Assert.All(names, n => Assert.Matches(@"^\d+@q[012]$", n));
			// The thrown exception is reported wrapped, as the InnerException of the event's
			// exception.
			Assert.IsType<InvalidOperationException>(errors[0].InnerException);
		}

		[Fact]
		public void ClrThreadPoolControllerReportsTheRuntimePool()
		{
			uint worker, io, freeWorker, freeIo;
			CLRThreadPool.Controller.CorGetMaxThreads(out worker, out io);
			CLRThreadPool.Controller.CorGetAvailableThreads(out freeWorker, out freeIo);
			int w, i;
			ThreadPool.GetMaxThreads(out w, out i);
			Assert.Equal((uint)w, worker);
			// At least one worker must be free, and the free count cannot exceed the maximum.
			Assert.InRange(freeWorker, 1u, worker);
		}
	}
}
