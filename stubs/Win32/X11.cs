// Stand-in for the Windows API: libX11 calls that the Module members are built on.
// Each area of the stand-in adds the declarations it needs in its own file (partial class).
using System;
using System.Runtime.InteropServices;

internal static partial class X11
{
	const string Lib = "libX11.so.6";

	[DllImport(Lib)] public static extern IntPtr XOpenDisplay(string name);
	[DllImport(Lib)] public static extern int XCloseDisplay(IntPtr display);
	[DllImport(Lib)] public static extern IntPtr XDefaultRootWindow(IntPtr display);
	[DllImport(Lib)] public static extern int XFlush(IntPtr display);
	[DllImport(Lib)] public static extern int XSync(IntPtr display, bool discard);
	[DllImport(Lib)] public static extern int XFree(IntPtr data);

	static IntPtr display;
	static readonly object sync = new object();

	/// <summary>The stand-in's own connection to the X server (DISPLAY), opened on first use;
	/// IntPtr.Zero when there is no X server.</summary>
	public static IntPtr Display {
		get {
			lock (sync) {
				if (display == IntPtr.Zero) {
					display = XOpenDisplay(null);
				}
				return display;
			}
		}
	}

	/// <summary>Serialises the callers of the shared connection.</summary>
	public static object Lock { get { return sync; } }
}
