using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace DocMakerHook
{
	/// <summary>
	/// An off-screen DC whose area is in screen coordinates. The DC is made on the first drawing
	/// after something gave it an area, and grows (keeping its pixels) when the area is unioned.
	/// </summary>
	public unsafe class DeviceContext : IDisposable
	{
		private const uint SRCCOPY = 0x00CC0020;

		Rectangle area;
		void* hdc;
		void* hbm;
		void* oldBitmap;

		public Rectangle AreaRectangle
		{
			get { return area; }
		}

		public bool HasDC
		{
			get { return hdc != null; }
		}

		public void SetArea(ref Rectangle rect)
		{
			Resize(rect);
		}

		public void UnionArea(Rectangle rect)
		{
			if (!rect.IsEmpty)
			{
				Resize(area.IsEmpty ? rect : Rectangle.Union(area, rect));
			}
		}

		void Resize(Rectangle rect)
		{
			if (rect == area)
			{
				return;
			}
			Rectangle old = area;
			area = rect;
			if (hdc != null)
			{
				void* oldDC = hdc, oldBm = hbm, oldSel = oldBitmap;
				hdc = null;
				BitBlt(old, oldDC, old.Location);
				Module.SelectObject(oldDC, oldSel);
				Module.DeleteDC(oldDC);
				Module.DeleteObject(oldBm);
			}
		}

		/// <summary>The DC, made white over the area on first use; null while the area is empty.</summary>
		public void* Handle
		{
			get
			{
				if (hdc == null && !area.IsEmpty)
				{
					hdc = Module.CreateCompatibleDC(null);
					hbm = Module.CreateCompatibleBitmap(hdc, area.Width, area.Height);
					oldBitmap = Module.SelectObject(hdc, hbm);
					void* pen = Module.SelectObject(hdc, Module.GetStockObject(8));
					void* brush = Module.SelectObject(hdc, Module.GetStockObject(0));
					Module.RoundRect(hdc, 0, 0, area.Width + 1, area.Height + 1, 0, 0);
					Module.SelectObject(hdc, pen);
					Module.SelectObject(hdc, brush);
				}
				return hdc;
			}
		}

		public void* SelectObject(void* obj)
		{
			return Module.SelectObject(Handle, obj);
		}

		/// <summary>Copies a screen rectangle's pixels from another DC (whose origin is at src).</summary>
		public void BitBlt(Rectangle rect, void* srcDC, Point src)
		{
			Module.BitBlt(Handle, rect.X - area.X, rect.Y - area.Y, rect.Width, rect.Height, srcDC, rect.X - src.X, rect.Y - src.Y, SRCCOPY);
		}

		public void RoundRect(Rectangle rect, int corner)
		{
			Module.RoundRect(Handle, rect.Left - area.X, rect.Top - area.Y, rect.Right - area.X, rect.Bottom - area.Y, corner, corner);
		}

		public void Circle(Point center, int radius)
		{
			Module.Ellipse(Handle, center.X - radius - area.X, center.Y - radius - area.Y, center.X + radius - area.X, center.Y + radius - area.Y);
		}

		public void DrawIcon(void* hIcon, Point location)
		{
			Module.DrawIconEx(Handle, location.X - area.X, location.Y - area.Y, hIcon, 0, 0, 0, null, 3);
		}

		public void DrawText(string text, Rectangle rect, void* font, uint color, uint format)
		{
			tagRECT r;
			r.left = rect.Left - area.X;
			r.top = rect.Top - area.Y;
			r.right = rect.Right - area.X;
			r.bottom = rect.Bottom - area.Y;
			void* old = SelectObject(font);
			Module.SetTextColor(Handle, color);
			Module.DrawTextW(Handle, text, -1, &r, format);
			SelectObject(old);
		}

		/// <summary>The pixels of the area as a new image; null without a DC.</summary>
		public Image CreateImage()
		{
			if (Handle == null)
			{
				return null;
			}
			return BitmapFromDC(hdc, hbm, area.Size);
		}

		internal static Bitmap BitmapFromDC(void* dc, void* bm, Size size)
		{
			Bitmap bmp = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
			BitmapData data = bmp.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			tagBITMAPINFOHEADER bmi = new tagBITMAPINFOHEADER();
			bmi.biSize = (uint)sizeof(tagBITMAPINFOHEADER);
			bmi.biWidth = size.Width;
			bmi.biHeight = -size.Height;
			bmi.biPlanes = 1;
			bmi.biBitCount = 32;
			Module.GetDIBits(dc, bm, 0, (uint)size.Height, (void*)data.Scan0, &bmi, 0);
			bmp.UnlockBits(data);
			return bmp;
		}

		public void Dispose()
		{
			if (hdc != null)
			{
				Module.SelectObject(hdc, oldBitmap);
				Module.DeleteDC(hdc);
				Module.DeleteObject(hbm);
				hdc = null;
			}
		}
	}
}
