using System.Runtime.InteropServices;

namespace Solveto.Win32
{
	public class Shell32
	{
		#region W32 API

		/// <summary>
		/// Windows shell export that reports whether the system is set to offline.
		/// </summary>
		[DllImport("shell32.dll")]
		public extern static bool InetIsOffline(uint dwFlags);

		#endregion
	}
}
