/*
 * Reads 32-bit ARGB pixels from a read-only lock and can stream them into a BitmapWriter row for
 * row, with a handler turning each colour into a palette index.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Solveto.Drawing.Imaging
{
	public unsafe class BitmapReader : BitmapDataNavigator
	{
		public BitmapReader(
			ImageEditor ied)
			:
			this(
			ied,
			PixelFormat.Format32bppArgb)
		{
		}

		public BitmapReader(
			ImageEditor ied,
			PixelFormat format)
			:
			base(
			ied,
			ImageLockMode.ReadOnly,
			format,
			GetStrideX(format))
		{
		}

		public BitmapReader(
			Bitmap bmp)
			:
			this(
			bmp,
			PixelFormat.Format32bppArgb)
		{
		}

		public BitmapReader(
			Bitmap bmp,
			PixelFormat format)
			:
			base(
			bmp,
			ImageLockMode.ReadOnly,
			format,
			GetStrideX(format))
		{
		}

		private static int GetStrideX(PixelFormat format)
		{
			switch (format)
			{
				case PixelFormat.Format32bppArgb:
					return 4;

				default:
					throw new NotSupportedException(format.ToString());
			}
		}

		/// <summary>
		/// Reads the four pixel bytes as one int, which FromArgb takes as alpha, red, green and
		/// blue from the high byte down.
		/// </summary>
		public Color Color
		{ get { return Color.FromArgb(*(int*)Pointer); }}

		public void WriteTo(
			BitmapWriter writer,
			ImagePixelEventHandler converter,
			ImagePixelEventArgs e)
		{
			ColorPalette palette = writer.ColorPalette;
			// The handler learns how many palette entries the target has, and each pixel's index
			// is whatever the handler leaves in e.ByteValue.
			e.MaxColors = palette.Entries.Length;
			while (MoveToNextY())
			{
				// The writer advances one row per source row; if a writer row is shorter than the
				// source row, MoveAndWrite throws.
				writer.MoveToNextY();
				while (MoveToNextX())
				{
					e.Color = Color;
					converter(this, e);
					writer.MoveAndWrite(e.ByteValue);
				}
			}
		}
	}
}
