using System.Runtime.InteropServices;

namespace Solveto.Win32
{
	public class Shell32
	{
		#region W32 API

		/// <summary>
		/// Windows export (url.dll) that reports whether the system is set to offline.
		/// </summary>
		[DllImport("url.dll")]
		public extern static bool InetIsOffline(uint dwFlags);

		#endregion
	}
}
