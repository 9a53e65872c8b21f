using System;
using System.Collections;
using System.Drawing;

namespace DocMakerHook
{
	/// <summary>
	/// One window with its parent chain, its rectangles and (on one window of the chain) the
	/// image captured from the screen.
	/// </summary>
	public unsafe class ControlInfo : IDisposable
	{
		private const uint SRCCOPY = 0x00CC0020;

		HWND__* hWnd;
		ControlInfo parent;
		Rectangle windowRectangle;
		string text;
		string className;
		int exStyle;

		/// <summary>The rectangle clipped by the monitor and the parents; empty when off-screen.</summary>
		public Rectangle WindowRectangleWithinMonitor;

		void* imageDC;
		void* imageBitmap;
		void* oldBitmap;
		Rectangle imageRectangle;

		public ControlInfo(HWND__* hWnd)
		{
			this.hWnd = hWnd;
			tagRECT r;
			if (Module.GetWindowRect(hWnd, &r) != 0)
			{
				windowRectangle = Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom);
			}
			char* buffer = stackalloc char[256];
			Module.GetWindowTextW(hWnd, buffer, 256);
			text = new string(buffer);
			Module.GetClassNameW(hWnd, buffer, 256);
			className = new string(buffer);
			exStyle = Module.GetWindowLongW(hWnd, -20);
			WindowRectangleWithinMonitor = Rectangle.Intersect(windowRectangle, Monitor);
		}

		static Rectangle Monitor
		{
			get { return new Rectangle(0, 0, Module.GetSystemMetrics(0), Module.GetSystemMetrics(1)); }
		}

		public HWND__* Handle
		{
			get { return hWnd; }
		}

		public ControlInfo Parent
		{
			get { return parent; }
		}

		public Rectangle WindowRectangle
		{
			get { return windowRectangle; }
		}

		public string Text
		{
			get { return text; }
		}

		public string ClassName
		{
			get { return className; }
		}

		/// <summary>Builds the parent chain; with fDesktop the screen is the outermost window.</summary>
		public bool CaptureWindow(bool fDesktop)
		{
			ControlInfo c = this;
			for (HWND__* h = Module.GetParent(hWnd); h != null; h = Module.GetParent(h))
			{
				c.parent = new ControlInfo(h);
				c = c.parent;
			}
			if (fDesktop)
			{
				c.parent = new ControlInfo(null);
				c.parent.windowRectangle = c.parent.WindowRectangleWithinMonitor = Monitor;
			}
			return !windowRectangle.IsEmpty;
		}

		/// <summary>The deepest window under the point inside this one, with this chain as its parents.</summary>
		public ControlInfo CaptureChild(Point pt)
		{
			tagPOINT p;
			p.x = pt.X;
			p.y = pt.Y;
			ArrayList chain = new ArrayList();
			for (HWND__* h = Module.WindowFromPoint(p); h != null; h = Module.GetParent(h))
			{
				if (h == hWnd)
				{
					ControlInfo c = this;
					for (int i = chain.Count - 1; i >= 0; i--)
					{
						ControlInfo child = new ControlInfo((HWND__*)(IntPtr)chain[i]);
						child.parent = c;
						c = child;
					}
					return c;
				}
				chain.Add((IntPtr)h);
			}
			return this;
		}

		/// <summary>Clips the on-monitor rectangles of the chain by the parents.</summary>
		public void ClipByParents()
		{
			if (parent != null)
			{
				parent.ClipByParents();
				WindowRectangleWithinMonitor = Rectangle.Intersect(WindowRectangleWithinMonitor, parent.WindowRectangleWithinMonitor);
			}
		}

		/// <summary>Copies the screen over the outermost visible window of the chain; returns that window, or null.</summary>
		public ControlInfo CaptureImage()
		{
			ControlInfo top = null;
			for (ControlInfo c = this; c != null; c = c.parent)
			{
				if (!c.WindowRectangleWithinMonitor.IsEmpty)
				{
					top = c;
				}
			}
			if (top == null)
			{
				return null;
			}
			top.DisposeImage();
			Rectangle r = top.WindowRectangleWithinMonitor;
			void* screen = Module.GetDC(null);
			top.imageDC = Module.CreateCompatibleDC(screen);
			top.imageBitmap = Module.CreateCompatibleBitmap(screen, r.Width, r.Height);
			top.oldBitmap = Module.SelectObject(top.imageDC, top.imageBitmap);
			Module.BitBlt(top.imageDC, 0, 0, r.Width, r.Height, screen, r.X, r.Y, SRCCOPY);
			Module.ReleaseDC(null, screen);
			top.imageRectangle = r;
			return top;
		}

		public bool HasImage
		{
			get { return imageDC != null; }
		}

		public bool HasImageRecursive
		{
			get { return FindImage() != null; }
		}

		/// <summary>This window or the nearest parent holding an image.</summary>
		public ControlInfo FindImage()
		{
			for (ControlInfo c = this; c != null; c = c.parent)
			{
				if (c.HasImage)
				{
					return c;
				}
			}
			return null;
		}

		public void UnionArea(DeviceContext dc)
		{
			dc.UnionArea(WindowRectangleWithinMonitor);
		}

		public void DrawImage(DeviceContext dc)
		{
			if (HasImage)
			{
				dc.BitBlt(imageRectangle, imageDC, imageRectangle.Location);
			}
		}

		bool DisposeImage()
		{
			if (!HasImage)
			{
				return false;
			}
			Module.SelectObject(imageDC, oldBitmap);
			Module.DeleteDC(imageDC);
			Module.DeleteObject(imageBitmap);
			imageDC = null;
			return true;
		}

		public bool DisposeImageRecursive()
		{
			bool disposed = false;
			for (ControlInfo c = this; c != null; c = c.parent)
			{
				disposed |= c.DisposeImage();
			}
			return disposed;
		}

		public void Dispose()
		{
			DisposeImageRecursive();
		}

		/// <summary>The next window down from ancestor toward this; null at this.</summary>
		public ControlInfo GetChild(ControlInfo ancestor)
		{
			for (ControlInfo c = this; c != null; c = c.parent)
			{
				if (c.parent == ancestor && c != ancestor)
				{
					return c;
				}
			}
			return null;
		}

		public bool IsSameWindow(ControlInfo info)
		{
			return info != null && info.hWnd == hWnd;
		}

		/// <summary>Every MSAA element here is a window, so there is no non-window part to copy.</summary>
		public ControlInfo CopyNonWindowFrom(ControlInfo info)
		{
			return this;
		}

		public bool IsClassName(string className, string realClassName, bool fSearchParent)
		{
			for (ControlInfo c = this; c != null; c = fSearchParent ? c.parent : null)
			{
				if (Same(c.className, className) || Same(c.className, realClassName))
				{
					return true;
				}
			}
			return false;
		}

		static bool Same(string a, string b)
		{
			return a != null && b != null && string.Compare(a, b, true) == 0;
		}

		public bool IsTopMost
		{
			get { return (exStyle & 8) != 0; }
		}

		public bool IsMenu
		{
			get { return IsClassName("#32768", null, false); }
		}

		public bool IsComboBoxList
		{
			get { return IsClassName("ComboLBox", null, false); }
		}

		public bool IsStartButton
		{
			get { return IsClassName("Button", null, false) && parent != null && parent.IsClassName("Shell_TrayWnd", null, false); }
		}

		public bool IsStillVisible
		{
			get { return Module.IsWindow(hWnd) != 0 && Module.IsWindowVisible(hWnd) != 0; }
		}

		/// <summary>The enclosing dialog or top-level window.</summary>
		public ControlInfo FindWindow()
		{
			ControlInfo c = this;
			while (c.parent != null && c.parent.hWnd != null)
			{
				c = c.parent;
			}
			return c;
		}

		/// <summary>The message of a message box (dialog class #32770 with a static text); null otherwise.</summary>
		public string MessageBoxText
		{
			get
			{
				if (!IsClassName("#32770", null, false))
				{
					return null;
				}
				HWND__* s = Module.FindWindowExW(hWnd, null, "Static", null);
				if (s == null)
				{
					return null;
				}
				string t = new ControlInfo(s).Text;
				return t.Length > 0 ? t : null;
			}
		}
	}
}
