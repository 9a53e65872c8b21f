// Stand-in for gdi32 and the user32 cursor/icon calls: device contexts, pens, brushes, fonts, bitmaps and cursors as a handle table over System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// In this stub, GDI handles are keys into gdiObjects, a table of System.Drawing objects, and are
/// not objects of Windows GDI.
/// </summary>
public struct HPEN__ { public int unused; }

public unsafe struct tagCURSORINFO
{
	public uint cbSize;
	public uint flags;
	public void* hCursor;
	public tagPOINT ptScreenPos;
}

public unsafe struct tagICONINFO
{
	public int fIcon;
	public uint xHotspot;
	public uint yHotspot;
	public void* hbmMask;
	public void* hbmColor;
}

public unsafe struct tagBITMAP
{
	public int bmType, bmWidth, bmHeight, bmWidthBytes;
	public ushort bmPlanes, bmBitsPixel;
	public void* bmBits;
}

public struct tagBITMAPINFOHEADER
{
	public uint biSize;
	public int biWidth, biHeight;
	public ushort biPlanes, biBitCount;
	public uint biCompression, biSizeImage;
	public int biXPelsPerMeter, biYPelsPerMeter;
	public uint biClrUsed, biClrImportant;
}

public static unsafe partial class Module
{
	sealed class GdiDC
	{
		public Bitmap Bitmap;
		public Graphics Graphics;
		public object Pen, Brush, Font;
		public void* HBitmap, HPen, HBrush, HFont;
		public Color TextColor = Color.Black;
		public bool Screen;
	}

	sealed class GdiIcon
	{
		public Bitmap Bitmap;
		public Point HotSpot;
		public void* HBitmap;
	}

	// Hollow brush and null pen: selected, they draw nothing.
	sealed class NullBrush { }
	sealed class NullPen { }

	static readonly Dictionary<IntPtr, object> gdiObjects = new Dictionary<IntPtr, object>();
	static readonly Dictionary<int, IntPtr> stockObjects = new Dictionary<int, IntPtr>();
	static long nextHandle = 0x10000;

	static void* AddObject(object o)
	{
		lock (gdiObjects) {
			IntPtr h = (IntPtr)(nextHandle += 4);
			gdiObjects[h] = o;
			return (void*)h;
		}
	}

	static object GetObject(void* h)
	{
		object o;
		lock (gdiObjects) {
			return h != null && gdiObjects.TryGetValue((IntPtr)h, out o) ? o : null;
		}
	}

	static Color FromColorRef(uint c)
	{
		return Color.FromArgb((int)(c & 0xff), (int)((c >> 8) & 0xff), (int)((c >> 16) & 0xff));
	}

	/// <summary>WHITE_BRUSH 0, BLACK_BRUSH 4, HOLLOW_BRUSH 5, WHITE_PEN 6, BLACK_PEN 7, NULL_PEN 8, DEFAULT_GUI_FONT 17.</summary>
	public static void* GetStockObject(int i)
	{
		lock (gdiObjects) {
			IntPtr h;
			if (!stockObjects.TryGetValue(i, out h)) {
				object o;
				// Other indexes give null here, while Windows has further stock objects such as
				// GRAY_BRUSH.
				switch (i) {
				case 0: o = new SolidBrush(Color.White); break;
				case 4: o = new SolidBrush(Color.Black); break;
				case 6: o = new Pen(Color.White); break;
				case 7: o = new Pen(Color.Black); break;
				case 17: o = SystemFonts.DefaultFont; break;
				case 5: o = new NullBrush(); break;
				case 8: o = new NullPen(); break;
				default: return null;
				}
				stockObjects[i] = h = (IntPtr)AddObject(o);
			}
			return (void*)h;
		}
	}

	/// <summary>PS_SOLID 0, PS_DASH 1, PS_DOT 2, PS_NULL 5.</summary>
	public static HPEN__* CreatePen(int style, int width, uint color)
	{
		if (style == 5) {
			return (HPEN__*)AddObject(new NullPen());
		}
		// PS_DASHDOT and any other style not tested below draw solid here, unlike Windows.
		Pen pen = new Pen(FromColorRef(color), Math.Max(width, 1));
		if (style == 1) pen.DashStyle = DashStyle.Dash;
		if (style == 2) pen.DashStyle = DashStyle.Dot;
		return (HPEN__*)AddObject(pen);
	}

	public static void* CreateSolidBrush(uint color)
	{
		return AddObject(new SolidBrush(FromColorRef(color)));
	}

	public static void* CreateFontW(int height, int width, int escapement, int orientation, int weight,
		uint italic, uint underline, uint strikeOut, uint charSet, uint outPrecision, uint clipPrecision,
		uint quality, uint pitchAndFamily, string faceName)
	{
		// Only weight and italic are read, and height is taken as the pixel size whatever its
		// sign. Windows reads a negative height as character height and a positive one as cell
		// height, and also honours width, underline and strike-out.
		FontStyle style = (weight >= 700 ? FontStyle.Bold : 0) | (italic != 0 ? FontStyle.Italic : 0);
		return AddObject(new Font(faceName ?? SystemFonts.DefaultFont.FontFamily.Name, Math.Max(Math.Abs(height), 1), style, GraphicsUnit.Pixel));
	}

	public static int DeleteObject(void* h)
	{
		lock (gdiObjects) {
			object o = GetObject(h);
			if (o == null || stockObjects.ContainsValue((IntPtr)h)) {
				return 0;
			}
			gdiObjects.Remove((IntPtr)h);
			IDisposable d = o as IDisposable;
			if (d != null) {
				d.Dispose();
			}
			return 1;
		}
	}

	/// <summary>A DC for the screen (hWnd null) or a window: its pixels are read through BitBlt from the screen.</summary>
	public static void* GetDC(HWND__* hWnd)
	{
		// hWnd is ignored and this DC has no Graphics, so drawing calls on it return 0, whereas on
		// Windows GetDC gives the window's client area to draw on.
		GdiDC dc = new GdiDC();
		dc.Screen = true;
		return AddObject(dc);
	}

	public static int ReleaseDC(HWND__* hWnd, void* hdc)
	{
		return DeleteDC(hdc);
	}

	/// <summary>A memory DC with a 1x1 bitmap selected, as on Windows.</summary>
	public static void* CreateCompatibleDC(void* hdc)
	{
		GdiDC dc = new GdiDC();
		dc.HBitmap = CreateCompatibleBitmap(hdc, 1, 1);
		dc.Bitmap = (Bitmap)GetObject(dc.HBitmap);
		dc.Graphics = Graphics.FromImage(dc.Bitmap);
		dc.HPen = GetStockObject(7);
		dc.Pen = GetObject(dc.HPen);
		dc.HBrush = GetStockObject(0);
		dc.Brush = GetObject(dc.HBrush);
		dc.HFont = GetStockObject(17);
		dc.Font = GetObject(dc.HFont);
		return AddObject(dc);
	}

	public static void* CreateCompatibleBitmap(void* hdc, int cx, int cy)
	{
		return AddObject(new Bitmap(Math.Max(cx, 1), Math.Max(cy, 1), PixelFormat.Format32bppArgb));
	}

	public static int DeleteDC(void* hdc)
	{
		GdiDC dc = GetObject(hdc) as GdiDC;
		if (dc == null) {
			return 0;
		}
		if (dc.Graphics != null) {
			dc.Graphics.Dispose();
		}
		lock (gdiObjects) {
			gdiObjects.Remove((IntPtr)hdc);
		}
		return 1;
	}

	/// <summary>Selects a bitmap, pen, brush or font into a DC and returns the previous one of that kind.</summary>
	public static void* SelectObject(void* hdc, void* h)
	{
		GdiDC dc = GetObject(hdc) as GdiDC;
		object o = GetObject(h);
		void* old = null;
		if (dc == null || o == null) {
			return null;
		}
		if (o is Bitmap) {
			old = dc.HBitmap;
			dc.HBitmap = h;
			dc.Bitmap = (Bitmap)o;
			if (dc.Graphics != null) {
				dc.Graphics.Dispose();
			}
			dc.Graphics = Graphics.FromImage(dc.Bitmap);
		} else if (o is Pen || o is NullPen) {
			old = dc.HPen;
			dc.HPen = h;
			dc.Pen = o;
		} else if (o is Font) {
			old = dc.HFont;
			dc.HFont = h;
			dc.Font = o;
		} else if (o is Brush || o is NullBrush) {
			old = dc.HBrush;
			dc.HBrush = h;
			dc.Brush = o;
		}
		return old;
	}

	/// <summary>SRCCOPY only: from the screen through Graphics.CopyFromScreen, or between memory DCs.</summary>
	public static int BitBlt(void* hdcDest, int x, int y, int cx, int cy, void* hdcSrc, int x1, int y1, uint rop)
	{
		GdiDC dest = GetObject(hdcDest) as GdiDC, src = GetObject(hdcSrc) as GdiDC;
		if (dest == null || dest.Graphics == null || cx <= 0 || cy <= 0) {
			return 0;
		}
		// rop is never read here, so every raster operation copies like SRCCOPY, unlike Windows,
		// which applies it.
		if (src == null || src.Screen) {
			dest.Graphics.CopyFromScreen(x1, y1, x, y, new Size(cx, cy));
		} else {
			CompositingMode mode = dest.Graphics.CompositingMode;
			dest.Graphics.CompositingMode = CompositingMode.SourceCopy;
			dest.Graphics.DrawImage(src.Bitmap, new Rectangle(x, y, cx, cy), x1, y1, cx, cy, GraphicsUnit.Pixel);
			dest.Graphics.CompositingMode = mode;
		}
		return 1;
	}

	static void Fill(GdiDC dc, GraphicsPath path)
	{
		if (dc.Brush is Brush) {
			dc.Graphics.FillPath((Brush)dc.Brush, path);
		}
		if (dc.Pen is Pen) {
			// Outlines are antialiased here, while Windows GDI draws them aliased.
			dc.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			dc.Graphics.DrawPath((Pen)dc.Pen, path);
			dc.Graphics.SmoothingMode = SmoothingMode.None;
		}
	}

	/// <summary>A rectangle with corners rounded by an ellipse of w x h, outlined with the pen, filled with the brush.</summary>
	public static int RoundRect(void* hdc, int left, int top, int right, int bottom, int w, int h)
	{
		GdiDC dc = GetObject(hdc) as GdiDC;
		if (dc == null || dc.Graphics == null) {
			return 0;
		}
		using (GraphicsPath path = new GraphicsPath()) {
			int r = right - 1, b = bottom - 1;
			w = Math.Max(Math.Min(w, r - left), 1);
			h = Math.Max(Math.Min(h, b - top), 1);
			path.AddArc(left, top, w, h, 180, 90);
			path.AddArc(r - w, top, w, h, 270, 90);
			path.AddArc(r - w, b - h, w, h, 0, 90);
			path.AddArc(left, b - h, w, h, 90, 90);
			path.CloseFigure();
			Fill(dc, path);
		}
		return 1;
	}

	public static int Ellipse(void* hdc, int left, int top, int right, int bottom)
	{
		GdiDC dc = GetObject(hdc) as GdiDC;
		if (dc == null || dc.Graphics == null) {
			return 0;
		}
		using (GraphicsPath path = new GraphicsPath()) {
			path.AddEllipse(left, top, right - left - 1, bottom - top - 1);
			Fill(dc, path);
		}
		return 1;
	}

	public static uint SetTextColor(void* hdc, uint color)
	{
		GdiDC dc = GetObject(hdc) as GdiDC;
		if (dc == null) {
			return 0xffffffff;
		}
		Color old = dc.TextColor;
		dc.TextColor = FromColorRef(color);
		return (uint)(old.R | old.G << 8 | old.B << 16);
	}

	/// <summary>Text in the selected font and text colour, transparent background; DT_CENTER 1, DT_VCENTER 4, DT_WORDBREAK 0x10.</summary>
	public static int DrawTextW(void* hdc, string text, int count, tagRECT* rect, uint format)
	{
		GdiDC dc = GetObject(hdc) as GdiDC;
		if (dc == null || dc.Graphics == null) {
			return 0;
		}
		if (count >= 0) {
			text = text.Substring(0, count);
		}
		Rectangle r = Rectangle.FromLTRB(rect->left, rect->top, rect->right, rect->bottom);
		using (StringFormat sf = new StringFormat())
		using (Brush brush = new SolidBrush(dc.TextColor)) {
			// Only these three flags are read. With DT_CALCRECT the text is still drawn and rect
			// is left unchanged, whereas Windows only measures and writes the size into rect.
			sf.Alignment = (format & 1) != 0 ? StringAlignment.Center : StringAlignment.Near;
			sf.LineAlignment = (format & 4) != 0 ? StringAlignment.Center : StringAlignment.Near;
			if ((format & 0x10) == 0) {
				sf.FormatFlags |= StringFormatFlags.NoWrap;
			}
			dc.Graphics.DrawString(text, (Font)dc.Font, brush, r, sf);
			return (int)Math.Ceiling(dc.Graphics.MeasureString(text, (Font)dc.Font, r.Width, sf).Height);
		}
	}

	public static int GetObjectW(void* h, int size, void* buffer)
	{
		Bitmap bmp = GetObject(h) as Bitmap;
		// Only bitmaps are answered here; for pens, brushes and fonts this returns 0, where
		// Windows fills the matching structure.
		if (bmp == null || size < sizeof(tagBITMAP)) {
			return 0;
		}
		tagBITMAP* bm = (tagBITMAP*)buffer;
		*bm = new tagBITMAP();
		bm->bmWidth = bmp.Width;
		bm->bmHeight = bmp.Height;
		bm->bmWidthBytes = bmp.Width * 4;
		bm->bmPlanes = 1;
		bm->bmBitsPixel = 32;
		return sizeof(tagBITMAP);
	}

	/// <summary>32-bit BI_RGB rows of a bitmap (top-down when biHeight is negative), alpha included.</summary>
	public static int GetDIBits(void* hdc, void* hbm, uint start, uint lines, void* bits, tagBITMAPINFOHEADER* bmi, uint usage)
	{
		Bitmap bmp = GetObject(hbm) as Bitmap;
		if (bmp == null) {
			return 0;
		}
		if (bits == null) {
			bmi->biWidth = bmp.Width;
			bmi->biHeight = bmp.Height;
			bmi->biPlanes = 1;
			bmi->biBitCount = 32;
			return bmp.Height;
		}
		// biBitCount and usage are ignored: rows are always written as 32-bit pixels, where
		// Windows converts them to the requested format.
		int w = bmp.Width, n = (int)Math.Min(lines, (uint)Math.Max(bmp.Height - (int)start, 0));
		bool topDown = bmi->biHeight < 0;
		BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
		try {
			for (int i = 0; i < n; i++) {
				int row = topDown ? (int)start + i : bmp.Height - 1 - ((int)start + i);
				Buffer.MemoryCopy((byte*)data.Scan0 + row * data.Stride, (byte*)bits + i * w * 4, w * 4, w * 4);
			}
		} finally {
			bmp.UnlockBits(data);
		}
		return n;
	}

	/// <summary>The current pointer position and shape (XFixes cursor image; the arrow when XFixes is missing).</summary>
	static void* currentCursor;

	public static int GetCursorInfo(tagCURSORINFO* info)
	{
		GdiIcon icon = new GdiIcon();
		if (GetCursorPos(&info->ptScreenPos) == 0) {
			return 0;
		}
		try {
			lock (X11.Lock) {
				X11.XFixesCursorImage* image = (X11.XFixesCursorImage*)X11.XFixesGetCursorImage(X11.Display);
				if (image != null) {
					icon.Bitmap = new Bitmap(image->width, image->height, PixelFormat.Format32bppArgb);
					IntPtr* pixels = (IntPtr*)image->pixels;
					for (int y = 0; y < image->height; y++) {
						for (int x = 0; x < image->width; x++) {
							icon.Bitmap.SetPixel(x, y, Color.FromArgb((int)(uint)(ulong)pixels[y * image->width + x]));
						}
					}
					icon.HotSpot = new Point(image->xhot, image->yhot);
					X11.XFree((IntPtr)image);
				}
			}
		} catch (DllNotFoundException) {
		}
		if (icon.Bitmap == null) {
			icon.Bitmap = new Bitmap(32, 32, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(icon.Bitmap)) {
				System.Windows.Forms.Cursors.Arrow.Draw(g, new Rectangle(0, 0, 32, 32));
			}
		}
		icon.HBitmap = AddObject(icon.Bitmap);
		// Each call destroys the handle the previous call returned, so a cursor handle stays valid
		// only until the next call, unlike on Windows; CopyIcon keeps one.
		if (currentCursor != null) {
			DestroyIcon(currentCursor);
		}
		info->hCursor = currentCursor = AddObject(icon);
		info->flags = 1; // CURSOR_SHOWING
		return 1;
	}

	public static void* CopyIcon(void* hIcon)
	{
		GdiIcon icon = GetObject(hIcon) as GdiIcon;
		if (icon == null) {
			return null;
		}
		GdiIcon copy = new GdiIcon();
		copy.Bitmap = (Bitmap)icon.Bitmap.Clone();
		copy.HotSpot = icon.HotSpot;
		copy.HBitmap = AddObject(copy.Bitmap);
		return AddObject(copy);
	}

	/// <summary>Hot spot and colour bitmap of an icon; the bitmap is the caller's to delete.</summary>
	public static int GetIconInfo(void* hIcon, tagICONINFO* info)
	{
		GdiIcon icon = GetObject(hIcon) as GdiIcon;
		if (icon == null) {
			return 0;
		}
		info->fIcon = 0;
		info->xHotspot = (uint)icon.HotSpot.X;
		info->yHotspot = (uint)icon.HotSpot.Y;
		info->hbmMask = null;
		info->hbmColor = AddObject(icon.Bitmap.Clone());
		return 1;
	}

	/// <summary>Draws an icon with its upper-left corner at (x, y), at its own size when cx and cy are 0.</summary>
	public static int DrawIconEx(void* hdc, int x, int y, void* hIcon, int cx, int cy, uint step, void* brush, uint flags)
	{
		GdiDC dc = GetObject(hdc) as GdiDC;
		GdiIcon icon = GetObject(hIcon) as GdiIcon;
		if (dc == null || dc.Graphics == null || icon == null) {
			return 0;
		}
		dc.Graphics.DrawImage(icon.Bitmap, new Rectangle(x, y, cx > 0 ? cx : icon.Bitmap.Width, cy > 0 ? cy : icon.Bitmap.Height));
		return 1;
	}

	public static int DestroyIcon(void* hIcon)
	{
		GdiIcon icon = GetObject(hIcon) as GdiIcon;
		if (icon == null) {
			return 0;
		}
		DeleteObject(icon.HBitmap);
		lock (gdiObjects) {
			gdiObjects.Remove((IntPtr)hIcon);
		}
		return 1;
	}
}
