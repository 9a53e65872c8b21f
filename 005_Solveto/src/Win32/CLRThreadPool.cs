namespace Solveto.Win32
{
	/// <summary>
	/// CLR ランタイムでホストしているスレッドプールへのアクセサを提供します。
	/// アクセサは CLR ランタイム ホスティング API の ICorThreadPool インターフェイス仕様に
	/// 準拠します。
	/// </summary>
	public class CLRThreadPool
	{
		/// <summary>
		/// ICorThreadPool インターフェイスを実装するオブジェクトへのアクセサを取得します。
		/// </summary>
		public static ICorThreadPool Controller
		{
			get { return thePool; }
		}

		/// <summary>
		/// Created once when the class is first used; the cast throws InvalidCastException if the
		/// object does not expose ICorThreadPool.
		/// </summary>
		private static ICorThreadPool thePool = (ICorThreadPool) new CorRuntimeHost();
	}
}
