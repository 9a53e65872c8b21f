/*
 * Writes one palette-index byte per pixel into an 8-bit indexed bitmap locked write-only, using
 * the cursor inherited from BitmapDataNavigator.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Solveto.Drawing.Imaging
{
	public unsafe class BitmapWriter : BitmapDataNavigator
	{
		public BitmapWriter(Bitmap bmp)
			:
			this(bmp, PixelFormat.Format8bppIndexed)
		{
		}

		public BitmapWriter(Bitmap bmp, PixelFormat format)
			:
			base(
			bmp,
			ImageLockMode.WriteOnly,
			format,
			GetStrideX(format))
		{
		}

		private static int GetStrideX(PixelFormat format)
		{
			switch (format)
			{
				case PixelFormat.Format8bppIndexed:
					return 1;

				default:
					throw new NotSupportedException(format.ToString());
			}
		}

		public void MoveAndWrite(byte value)
		{
			// Moves before writing, so callers need MoveToNextY first; going past the row end
			// throws instead of writing.
			if (!MoveToNextX())
				throw new ArgumentOutOfRangeException("X");
			*Pointer = value;
		}
	}
}
