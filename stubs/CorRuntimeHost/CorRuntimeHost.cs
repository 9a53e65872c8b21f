// Stand-in for the mscoree CorRuntimeHost coclass: its ICorThreadPool over the runtime's own thread pool.
using System.Threading;

namespace Solveto.Win32
{
	public class CorRuntimeHost : ICorThreadPool
	{
		public void CorSetMaxThreads(uint maxWorkerThreads, uint maxIOCompletionThreads)
		{
			ThreadPool.SetMaxThreads((int)maxWorkerThreads, (int)maxIOCompletionThreads);
		}

		public void CorGetMaxThreads(out uint maxWorkerThreads, out uint maxIOCompletionThreads)
		{
			int w, io;
			ThreadPool.GetMaxThreads(out w, out io);
			maxWorkerThreads = (uint)w;
			maxIOCompletionThreads = (uint)io;
		}

		public void CorGetAvailableThreads(out uint availableWorkerThreads, out uint availableIOCompletionThreads)
		{
			int w, io;
			ThreadPool.GetAvailableThreads(out w, out io);
			availableWorkerThreads = (uint)w;
			availableIOCompletionThreads = (uint)io;
		}
	}
}
