namespace Solveto.Win32
{
	/// <summary>
	/// CLR ランタイム ホスティング API の ICorThreadPool (mscoree.idl) のうち、スレッド数を扱うメソッドです。
	/// </summary>
	public interface ICorThreadPool
	{
		void CorSetMaxThreads(uint maxWorkerThreads, uint maxIOCompletionThreads);
		void CorGetMaxThreads(out uint maxWorkerThreads, out uint maxIOCompletionThreads);
		void CorGetAvailableThreads(out uint availableWorkerThreads, out uint availableIOCompletionThreads);
	}
}
