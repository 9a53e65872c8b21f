/*
 * Runs queued delegate jobs on a fixed number of worker threads that are created on demand.
 * Enqueue adds a DelegateObject under the queue's lock and starts at most one new worker, in the
 * first free slot. Each worker dequeues jobs until the queue is empty, then frees its slot and
 * ends, so a later Enqueue starts a fresh one. Exceptions thrown by jobs go to the ThreadException
 * event and do not end the worker.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Solveto.Threading {
	public class DelegateObject {
		private Delegate Method;
		private object[] Arguments;
		public DelegateObject(Delegate job, params object[] args) {
			Method    = job;
			Arguments = args;
		}
		public void Invoke() {
			Method.DynamicInvoke(Arguments);
		}
	}

	public class ThreadQueue {
		private System.Collections.Queue Queue = new System.Collections.Queue();
		private System.Threading.Thread[] Threads;
		private int             _maxQueueCount = 0;
		private string          NameFormat;
		public bool             IsBackground;

		public ThreadQueue(int threadCount) : this(threadCount, "#{0}") {}
		public ThreadQueue(int threadCount, string nameFormat) {
			NameFormat = nameFormat;
			Threads = new System.Threading.Thread[threadCount];
		}

		public void Enqueue(Delegate job, params object[] args) {
			Enqueue(new DelegateObject(job, args));
		}
		public void Enqueue(DelegateObject job) {
			// 一定以上ジョブが溜まっていたら、空くまで待つ。
			if (this.MaxQueueCount > 0) {
				WaitQueueCount(this.MaxQueueCount);
			}
			lock (Queue.SyncRoot) {
				// スレッドの起動を試みる
				Queue.Enqueue(job);
				// Example with three slots: the first job starts worker 0, and a second job that
				// arrives while it runs starts worker 1. Once all three slots hold a thread,
				// further jobs are only queued.
				StartThreads();
			}
		}

		private void StartThreads() {
			lock (Queue.SyncRoot) {
				lock (Threads) {
					for (int i = 0; i < Threads.Length; i++) {
						if (Threads[i] == null) {
							Thread th = CreateThread(new ThreadStart(ThreadMain), i);
							Threads[i] = th;
							th.Start();
							break;
						}
					}
				}
			}
		}

		private void RemoveThread(Thread t) {
			lock (Threads) {
				for (int i = 0; i < Threads.Length; i++) {
					if (Threads[i] == t) {
						Threads[i] = null;
						break;
					}
				}
			}
		}

		protected virtual Thread CreateThread(ThreadStart start, int index) {
			Thread thread = new Thread(start);
			thread.IsBackground = IsBackground;
			if (NameFormat != null) {
				thread.Name = string.Format(NameFormat, index);
			}
			return thread;
		}

		[Conditional("DEBUG")]
		private void DebugWrite(string text) {
		}

		private void ThreadMain() {
			DebugWrite("[" + Thread.CurrentThread.Name + "] ThreadMain()");
			while (true) {
				DelegateObject job;
				lock (Queue.SyncRoot) {
					Monitor.PulseAll(Queue.SyncRoot);
					try {
						job = (DelegateObject)Queue.Dequeue();
					} catch (InvalidOperationException) {
						this.RemoveThread(Thread.CurrentThread);
						break;
					}
				}
				try {
					job.Invoke();
				} catch (Exception err) {
					OnThreadException(err);
				}
			}
			DebugWrite("[" + Thread.CurrentThread.Name + "] end of ThreadMain()");
		}

		protected virtual void OnThreadException(Exception err) {
			if (ThreadException != null) {
				ThreadException(this, new ThreadExceptionEventArgs(err));
			}
		}
		public event ThreadExceptionEventHandler ThreadException;

		/// <summary>
		/// スレッドキューに行列して良い数
		/// </summary>
		public int MaxQueueCount {
			get {
				return _maxQueueCount;
			}
			set {
				_maxQueueCount = value;
			}
		}

		/// <summary>
		/// キューが空になるまで待つ
		/// </summary>
		public void WaitQueueEmpty() {
			// The wait ends when no job is left in the queue; jobs already taken by workers may
			// still be running.
			WaitQueueCount(1);
		}

		/// <summary>
		/// スレッドの待ち行列がcount未満になるまで待つ
		/// </summary>
		/// <param name="count"></param>
		public void WaitQueueCount(int count) {
			if (count <= 0) {
				throw new ArgumentOutOfRangeException("count");
			}
			lock (Queue.SyncRoot) {
				while (Queue.Count >= count) {
					Monitor.Wait(Queue.SyncRoot);
					Monitor.PulseAll(Queue.SyncRoot);
				}
			}
		}
	}
}
