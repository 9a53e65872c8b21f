// Stand-in for the Windows API: libX11/libXfixes calls behind the user32 window, cursor and hook members.
using System;
using System.Runtime.InteropServices;
using System.Text;

internal static partial class X11
{
	[StructLayout(LayoutKind.Sequential)]
	public struct XWindowAttributes
	{
		public int x, y, width, height, border_width, depth;
		public IntPtr visual, root;
		public int c_class, bit_gravity, win_gravity, backing_store;
		public IntPtr backing_planes, backing_pixel;
		public int save_under;
		public IntPtr colormap;
		public int map_installed, map_state;
		public IntPtr all_event_masks, your_event_mask, do_not_propagate_mask;
		public int override_redirect;
		public IntPtr screen;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XClassHint
	{
		public IntPtr res_name, res_class;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct XFixesCursorImage
	{
		public short x, y;
		public ushort width, height, xhot, yhot;
		public IntPtr cursor_serial, pixels, atom, name;
	}

	[DllImport(Lib)] public static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
	[DllImport(Lib)] public static extern int XGetWindowAttributes(IntPtr display, IntPtr w, out XWindowAttributes attr);
	[DllImport(Lib)] public static extern bool XTranslateCoordinates(IntPtr display, IntPtr src, IntPtr dest, int x, int y, out int dx, out int dy, out IntPtr child);
	[DllImport(Lib)] public static extern bool XQueryPointer(IntPtr display, IntPtr w, out IntPtr root, out IntPtr child, out int rootX, out int rootY, out int winX, out int winY, out uint mask);
	[DllImport(Lib)] public static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);
	[DllImport(Lib)] public static extern int XGetClassHint(IntPtr display, IntPtr w, out XClassHint hint);
	[DllImport(Lib)] public static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
	[DllImport(Lib)] public static extern int XGetWindowProperty(IntPtr display, IntPtr w, IntPtr property, IntPtr offset, IntPtr length, bool delete, IntPtr reqType, out IntPtr actualType, out int actualFormat, out IntPtr nitems, out IntPtr bytesAfter, out IntPtr prop);
	[DllImport(Lib)] public static extern int XDisplayWidth(IntPtr display, int screen);
	[DllImport(Lib)] public static extern int XDisplayHeight(IntPtr display, int screen);
	[DllImport(Lib)] public static extern int XDefaultScreen(IntPtr display);
	[DllImport(Lib)] public static extern IntPtr XSetErrorHandler(IntPtr handler);
	[DllImport("libXfixes.so.3")] public static extern IntPtr XFixesGetCursorImage(IntPtr display);

	public delegate int ErrorHandler(IntPtr display, IntPtr error);
	static readonly ErrorHandler ignoreErrors = delegate { return 0; };

	/// <summary>Runs f on the shared connection under the lock, with X errors (a window gone
	/// meanwhile) ignored instead of ending the process.</summary>
	public static T Quiet<T>(Func<IntPtr, T> f)
	{
		lock (Lock) {
			IntPtr old = XSetErrorHandler(Marshal.GetFunctionPointerForDelegate(ignoreErrors));
			try {
				return f(Display);
			} finally {
				XSetErrorHandler(old);
			}
		}
	}

	public static IntPtr Root { get { return XDefaultRootWindow(Display); } }

	/// <summary>Parent and children (bottom to top) of a window; false when it is gone.</summary>
	public static bool QueryTree(IntPtr w, out IntPtr parent, out IntPtr[] children)
	{
		IntPtr root, list = IntPtr.Zero, p = IntPtr.Zero;
		int count = 0;
		children = new IntPtr[0];
		bool ok = Quiet(d => XQueryTree(d, w, out root, out p, out list, out count) != 0);
		parent = p;
		if (!ok) {
			return false;
		}
		if (list != IntPtr.Zero) {
			children = new IntPtr[count];
			Marshal.Copy(list, children, 0, count);
			XFree(list);
		}
		return true;
	}

	public static bool GetAttributes(IntPtr w, out XWindowAttributes attr)
	{
		XWindowAttributes a = new XWindowAttributes();
		bool ok = Quiet(d => XGetWindowAttributes(d, w, out a) != 0);
		attr = a;
		return ok;
	}

	/// <summary>A window's title: _NET_WM_NAME (UTF-8), else WM_NAME.</summary>
	public static string GetTitle(IntPtr w)
	{
		return Quiet(d => {
			IntPtr type, nitems, after, prop;
			int format;
			if (XGetWindowProperty(d, w, XInternAtom(d, "_NET_WM_NAME", false), IntPtr.Zero, (IntPtr)1024, false,
				XInternAtom(d, "UTF8_STRING", false), out type, out format, out nitems, out after, out prop) == 0 && prop != IntPtr.Zero) {
				int n = (int)nitems;
				byte[] bytes = new byte[n];
				Marshal.Copy(prop, bytes, 0, n);
				XFree(prop);
				if (n > 0) {
					return Encoding.UTF8.GetString(bytes);
				}
			}
			IntPtr name;
			if (XFetchName(d, w, out name) == 0 || name == IntPtr.Zero) {
				return null;
			}
			string s = Marshal.PtrToStringAnsi(name);
			XFree(name);
			return s;
		});
	}

	/// <summary>A window's WM_CLASS class part, or null.</summary>
	public static string GetClass(IntPtr w)
	{
		return Quiet(d => {
			XClassHint hint;
			if (XGetClassHint(d, w, out hint) == 0) {
				return null;
			}
			string s = Marshal.PtrToStringAnsi(hint.res_class);
			XFree(hint.res_name);
			XFree(hint.res_class);
			return s;
		});
	}
}
