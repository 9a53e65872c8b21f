/*
 * Walks the pixels of a bitmap locked with LockBits, row by row and then pixel by pixel, through a
 * raw byte pointer that subclasses read or write. Construction locks the whole bitmap and calls
 * Reset. Callers then call MoveToNextY before each run of MoveToNextX calls, and Dispose unlocks
 * the bits. When the editor's image is not a Bitmap, a converted copy is created and owned here,
 * so Dispose also frees it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Solveto.Drawing.Imaging
{
	public unsafe class BitmapDataNavigator : IDisposable
	{
		protected Bitmap Bitmap;
		private readonly bool OwnBitmap;
		private BitmapData BitmapData;
		/// <summary>
		/// The current pixel; it becomes null once either move method runs past the last row or
		/// column.
		/// </summary>
		protected byte* Pointer;
		protected byte* PointerX0;
		/// <summary>
		/// Bytes per pixel, supplied by the subclass for the locked pixel format.
		/// </summary>
		protected int StrideX;
		protected int StrideY;

		protected int X;
		protected int Y;

		protected int Width;
		protected int Height;

		public ColorPalette ColorPalette
		{ get { return Bitmap.Palette; }}

		protected BitmapDataNavigator(
			ImageEditor ied,
			ImageLockMode mode,
			PixelFormat format,
			int strideX)
		{
			Image image = ied.ImageOrThrow;

			if (image is Bitmap)
			{
				OwnBitmap = false;
			}
			else
			{
				image = ied.CreateBitmap(format, true);
				OwnBitmap = true;
			}

			Initialize((Bitmap)image, mode, format, strideX);
		}

		protected BitmapDataNavigator(
			Bitmap bmp,
			ImageLockMode mode,
			PixelFormat format,
			int strideX)
		{
			OwnBitmap = false;
			this.Initialize(bmp, mode, format, strideX);
		}

		private void Initialize(Bitmap bmp,
			ImageLockMode mode,
			PixelFormat format,
			int strideX)
		{
			Bitmap = bmp;
			Width = Bitmap.Width;
			Height = Bitmap.Height;
			Rectangle rectangle = new Rectangle(0, 0, Width, Height);
			BitmapData = Bitmap.LockBits(rectangle, mode, format);
			StrideX = strideX;
			Reset();
		}

		public void Dispose()
		{
			if (BitmapData != null)
			{
				Bitmap.UnlockBits(BitmapData);
				BitmapData = null;
			}
			if (OwnBitmap)
			{
				Bitmap.Dispose();
				Bitmap = null;
			}
		}

		public void Reset()
		{
			// Rows are always walked top to bottom: Scan0 is the top row in either layout, and a
			// negative stride (bottom-up layout) steps down through memory to the next row.
			PointerX0 = (byte*)BitmapData.Scan0.ToPointer();
			StrideY = BitmapData.Stride;
			// Both cursors start at -1 and the row pointer one stride before Scan0, so the first
			// MoveToNextY lands on row 0.
			X = Y = -1;
			PointerX0 -= StrideY;
		}

		public bool MoveToNextY()
		{
			Y++;
			if (Y >= Height)
			{
				Pointer = null;
				return false;
			}
			PointerX0 += StrideY;
			// Pointer sits one pixel before the row start, so the first MoveToNextX lands on
			// column 0.
			Pointer = PointerX0 - StrideX;
			X = -1;
			return true;
		}

		public bool MoveToNextX()
		{
			X++;
			if (X >= Width)
			{
				Pointer = null;
				return false;
			}
			Pointer += StrideX;
			return true;
		}
	}
}
