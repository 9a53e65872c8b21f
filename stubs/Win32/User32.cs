// Stand-in for user32 (windows, system metrics, pointer) over the X server: a window handle is the X window id.
using System;

public struct HWND__ { public int unused; }

public struct tagPOINT { public int x, y; }

public unsafe struct tagEVENTMSG
{
	public uint message;
	public uint paramL;
	public uint paramH;
	public uint time;
	public HWND__* hwnd;
}

public static unsafe partial class Module
{
	static IntPtr Xid(HWND__* hWnd) { return (IntPtr)hWnd; }

	/// <summary>The deepest viewable window that contains the point (screen coordinates).</summary>
	public static HWND__* WindowFromPoint(tagPOINT pt)
	{
		if (X11.Display == IntPtr.Zero) {
			return null;
		}
		IntPtr root = X11.Root;
		return (HWND__*)X11.Quiet(d => {
			IntPtr w = IntPtr.Zero, child;
			int x, y;
			for (IntPtr from = root; X11.XTranslateCoordinates(d, root, from, pt.x, pt.y, out x, out y, out child)
				&& child != IntPtr.Zero; from = child) {
				w = child;
			}
			return w;
		});
	}

	/// <summary>The parent window; null for a top-level window (a child of the root).</summary>
	public static HWND__* GetParent(HWND__* hWnd)
	{
		IntPtr parent;
		IntPtr[] children;
		if (!X11.QueryTree(Xid(hWnd), out parent, out children) || parent == X11.Root) {
			return null;
		}
		return (HWND__*)parent;
	}

	public static int IsWindow(HWND__* hWnd)
	{
		X11.XWindowAttributes a;
		return hWnd != null && X11.GetAttributes(Xid(hWnd), out a) ? 1 : 0;
	}

	/// <summary>Viewable: mapped with all its ancestors.</summary>
	public static int IsWindowVisible(HWND__* hWnd)
	{
		X11.XWindowAttributes a;
		return X11.GetAttributes(Xid(hWnd), out a) && a.map_state == 2 ? 1 : 0;
	}

	/// <summary>The window's rectangle in screen coordinates, border included.</summary>
	public static int GetWindowRect(HWND__* hWnd, tagRECT* rect)
	{
		X11.XWindowAttributes a;
		int x = 0, y = 0;
		IntPtr child, w = Xid(hWnd), root = X11.Root;
		if (!X11.GetAttributes(w, out a)) {
			return 0;
		}
		X11.Quiet(d => X11.XTranslateCoordinates(d, w, root, -a.border_width, -a.border_width, out x, out y, out child));
		rect->left = x;
		rect->top = y;
		rect->right = x + a.width + 2 * a.border_width;
		rect->bottom = y + a.height + 2 * a.border_width;
		return 1;
	}

	static int CopyString(string s, char* buffer, int max)
	{
		int n = 0;
		if (s != null && max > 0) {
			for (n = 0; n < s.Length && n < max - 1; n++) {
				buffer[n] = s[n];
			}
		}
		if (max > 0) {
			buffer[n] = '\0';
		}
		return n;
	}

	public static int GetWindowTextW(HWND__* hWnd, char* text, int max)
	{
		return CopyString(X11.GetTitle(Xid(hWnd)), text, max);
	}

	public static int GetClassNameW(HWND__* hWnd, char* name, int max)
	{
		return CopyString(X11.GetClass(Xid(hWnd)), name, max);
	}

	/// <summary>GWL_STYLE: WS_CHILD, WS_VISIBLE; GWL_EXSTYLE: WS_EX_TOPMOST for override-redirect windows (menus, pop-ups).</summary>
	public static int GetWindowLongW(HWND__* hWnd, int index)
	{
		X11.XWindowAttributes a;
		if (!X11.GetAttributes(Xid(hWnd), out a)) {
			return 0;
		}
		if (index == -20) {
			return a.override_redirect != 0 ? 0x8 : 0;
		}
		if (index == -16) {
			return (GetParent(hWnd) != null ? 0x40000000 : 0) | (a.map_state == 2 ? 0x10000000 : 0);
		}
		return 0;
	}

	public static int GetSystemMetrics(int index)
	{
		IntPtr d = X11.Display;
		switch (index) {
		case 0: // SM_CXSCREEN
			return d == IntPtr.Zero ? 0 : X11.XDisplayWidth(d, X11.XDefaultScreen(d));
		case 1: // SM_CYSCREEN
			return d == IntPtr.Zero ? 0 : X11.XDisplayHeight(d, X11.XDefaultScreen(d));
		case 13: // SM_CXCURSOR
		case 14:
			return 32;
		case 36: // SM_CXDOUBLECLK, SM_CYDOUBLECLK
		case 37:
		case 68: // SM_CXDRAG, SM_CYDRAG
		case 69:
			return 4;
		}
		return 0;
	}

	public static uint GetDoubleClickTime()
	{
		return 500;
	}

	public static int GetCursorPos(tagPOINT* pt)
	{
		IntPtr root, child;
		int wx, wy;
		uint mask;
		lock (X11.Lock) {
			if (X11.Display == IntPtr.Zero || !X11.XQueryPointer(X11.Display, X11.Root, out root, out child, out pt->x, out pt->y, out wx, out wy, out mask)) {
				return 0;
			}
		}
		return 1;
	}

	/// <summary>The children of parent (the root when null), topmost first, after childAfter, that match
	/// the class and the title (null matches any).</summary>
	public static HWND__* FindWindowExW(HWND__* parent, HWND__* childAfter, string className, string windowName)
	{
		IntPtr p;
		IntPtr[] children;
		X11.QueryTree(parent == null ? X11.Root : Xid(parent), out p, out children);
		bool after = childAfter == null;
		for (int i = children.Length - 1; i >= 0; i--) {
			IntPtr w = children[i];
			if (!after) {
				after = w == Xid(childAfter);
			} else if ((className == null || string.Equals(X11.GetClass(w), className, StringComparison.OrdinalIgnoreCase))
				&& (windowName == null || X11.GetTitle(w) == windowName)) {
				return (HWND__*)w;
			}
		}
		return null;
	}
}
