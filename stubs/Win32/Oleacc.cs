// Stand-in for oleacc (MSAA): IAccessible objects built from X windows: role from the window's place in the tree, name from its title.
using System;
using Accessibility;

public static unsafe partial class Module
{
	sealed class XAccessible : IAccessible
	{
		readonly IntPtr window;

		public XAccessible(IntPtr w) { window = ObjectWindow(w); }

		static IntPtr[] ChildrenOf(IntPtr w)
		{
			IntPtr parent;
			IntPtr[] children;
			X11.QueryTree(w, out parent, out children);
			return children;
		}

		/// <summary>An untitled window that is its parent's only child is the parent's client
		/// area (toolkits such as Mono's put one in every control): the object is the parent's.</summary>
		static bool IsClientArea(IntPtr w)
		{
			HWND__* parent = GetParent((HWND__*)w);
			return parent != null && string.IsNullOrEmpty(X11.GetTitle(w)) && ChildrenOf((IntPtr)parent).Length == 1;
		}

		static IntPtr ObjectWindow(IntPtr w)
		{
			while (IsClientArea(w)) {
				w = (IntPtr)GetParent((HWND__*)w);
			}
			return w;
		}

		public IntPtr Window { get { return window; } }

		HWND__* Handle { get { return (HWND__*)window; } }

		/// <summary>The windows inside, those of the client area included.</summary>
		IntPtr[] Children
		{
			get
			{
				IntPtr[] children = ChildrenOf(window);
				return children.Length == 1 && IsClientArea(children[0]) ? ChildrenOf(children[0]) : children;
			}
		}

		/// <summary>The title; null for an untitled window, as MSAA gives no name.</summary>
		public string get_accName(object child)
		{
			string title = X11.GetTitle(window);
			return title == "" ? null : title;
		}

		/// <summary>Top-level: window, or pop-up menu when override-redirect; a child with children: client;
		/// a leaf child: push button when it has a title, else client.</summary>
		public object get_accRole(object child)
		{
			if (GetParent(Handle) == null) {
				return (GetWindowLongW(Handle, -20) & 8) != 0 ? 0x0B : 0x09;
			}
			return Children.Length == 0 && !string.IsNullOrEmpty(X11.GetTitle(window)) ? 0x2B : 0x0A;
		}

		public object get_accState(object child)
		{
			return IsWindowVisible(Handle) != 0 ? 0 : 0x8000; // STATE_SYSTEM_INVISIBLE
		}

		public object accParent
		{
			get
			{
				HWND__* parent = GetParent(Handle);
				return parent == null ? null : new XAccessible((IntPtr)parent);
			}
		}

		public int accChildCount { get { return Children.Length; } }

		public object get_accChild(object child)
		{
			IntPtr[] children = Children;
			int i = Convert.ToInt32(child) - 1;
			return i >= 0 && i < children.Length ? new XAccessible(children[i]) : null;
		}

		public void accLocation(out int left, out int top, out int width, out int height, object child)
		{
			tagRECT r;
			GetWindowRect(Handle, &r);
			left = r.left;
			top = r.top;
			width = r.right - r.left;
			height = r.bottom - r.top;
		}

		public object accHitTest(int x, int y)
		{
			tagPOINT pt;
			pt.x = x;
			pt.y = y;
			HWND__* w = WindowFromPoint(pt);
			return w == null ? null : (object)(w == Handle ? (object)0 : new XAccessible((IntPtr)w));
		}

		public string get_accValue(object child) { return null; }
		public string get_accDescription(object child) { return null; }
		public string get_accHelp(object child) { return null; }
		public int get_accHelpTopic(out string file, object child) { file = null; return -1; }
		public string get_accKeyboardShortcut(object child) { return null; }
		public string get_accDefaultAction(object child) { return null; }
		public object accFocus { get { return null; } }
		public object accSelection { get { return null; } }
		public void accSelect(int flags, object child) { }
		public object accNavigate(int dir, object start) { return null; }
		public void accDoDefaultAction(object child) { }
		public void set_accName(object child, string name) { }
		public void set_accValue(object child, string value) { }
	}

	/// <summary>OBJID_WINDOW (0) and OBJID_CLIENT (-4) of a window; E_FAIL for a window that is gone.</summary>
	public static int AccessibleObjectFromWindow(HWND__* hWnd, uint objectId, ref Guid riid, out object accessible)
	{
		accessible = null;
		if (IsWindow(hWnd) == 0) {
			return unchecked((int)0x80004005);
		}
		accessible = new XAccessible((IntPtr)hWnd);
		return 0;
	}

	public static int AccessibleObjectFromPoint(tagPOINT pt, out IAccessible accessible, out object child)
	{
		HWND__* w = WindowFromPoint(pt);
		accessible = w == null ? null : new XAccessible((IntPtr)w);
		child = 0;
		return w == null ? unchecked((int)0x80004005) : 0;
	}

	public static int AccessibleObjectFromEvent(HWND__* hWnd, uint objectId, uint childId, out IAccessible accessible, out object child)
	{
		object o;
		Guid iid = typeof(IAccessible).GUID;
		int hr = AccessibleObjectFromWindow(hWnd, objectId, ref iid, out o);
		accessible = (IAccessible)o;
		child = (int)childId;
		return hr;
	}

	public static int WindowFromAccessibleObject(IAccessible accessible, HWND__** hWnd)
	{
		XAccessible x = accessible as XAccessible;
		*hWnd = x == null ? null : (HWND__*)x.Window;
		return x == null ? unchecked((int)0x80004005) : 0;
	}
}
