using System;
using System.Drawing;

namespace DocMakerHook
{
	/// <summary>The mouse cursor's shape at the time of a capture.</summary>
	public unsafe class CursorCapture
	{
		void* hIcon;
		Point hotSpot;
		Bitmap bitmap;

		/// <summary>Null when no cursor is shown.</summary>
		public static CursorCapture Capture()
		{
			tagCURSORINFO ci = new tagCURSORINFO();
			ci.cbSize = (uint)sizeof(tagCURSORINFO);
			if (Module.GetCursorInfo(&ci) == 0 || (ci.flags & 1) == 0)
			{
				return null;
			}
			tagICONINFO ii;
			CursorCapture cursor = new CursorCapture();
			cursor.hIcon = Module.CopyIcon(ci.hCursor);
			if (cursor.hIcon == null || Module.GetIconInfo(cursor.hIcon, &ii) == 0)
			{
				return null;
			}
			cursor.hotSpot = new Point((int)ii.xHotspot, (int)ii.yHotspot);
			tagBITMAP bm;
			Module.GetObjectW(ii.hbmColor, sizeof(tagBITMAP), &bm);
			cursor.bitmap = DeviceContext.BitmapFromDC(null, ii.hbmColor, new Size(bm.bmWidth, bm.bmHeight));
			Module.DeleteObject(ii.hbmColor);
			Module.DeleteObject(ii.hbmMask);
			return cursor;
		}

		~CursorCapture()
		{
			Module.DestroyIcon(hIcon);
		}

		/// <summary>Where the cursor lies when its hot spot is at location.</summary>
		public Rectangle GetBounds(Point location)
		{
			return new Rectangle(location - new Size(hotSpot), bitmap.Size);
		}

		public void Draw(DeviceContext dc, Point location)
		{
			dc.DrawIcon(hIcon, GetBounds(location).Location);
		}

		public void Draw(Graphics g, Point location)
		{
			g.DrawImage(bitmap, GetBounds(location));
		}
	}
}
