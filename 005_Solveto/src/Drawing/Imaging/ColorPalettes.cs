/*
 * Supplies lazily built, shared 8-bit palettes (the GDI+ default, 256 grays and a 216-colour web
 * cube) together with pixel handlers that pick each colour's index in them. Each palette is taken
 * from a temporary 1x1 indexed bitmap of the chosen depth, and its entries are then overwritten.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;

namespace Solveto.Drawing.Imaging
{
	internal class ColorPalettes
	{
		private ColorPalettes()
		{
		}

		#region Windows
		static ColorPalette _windows = null;
		public static ColorPalette WindowsDefault
		{
			get
			{
				if (_windows == null)
					_windows = CreateColorPalette(PixelFormat.Format8bppIndexed);
				return _windows;
			}
		}
		#endregion

		#region Gray scale
		static ColorPalette _grayScale = null;

		static void ConvertToGrascale(object sender, ImagePixelEventArgs e)
		{
			e.ByteValue = e.ColorLuminanceByte;
		}

		public static ColorPalette GrayScale
		{
			get
			{
				if (_grayScale == null)
					_grayScale = CreateGrayScaleColorPalette(256);
				return _grayScale;
			}
		}

		public static ImagePixelEventHandler ImagePixelConverterToGrayScale =
			new ImagePixelEventHandler(ConvertToGrascale);

		private static ColorPalette CreateGrayScaleColorPalette(int nColors)
		{
			ColorPalette palette = CreateColorPalette(nColors);
			for (int i = 0; i < nColors; i++)
			{
				// Spreads the entries evenly from black to white; with 256 colours entry i is gray
				// level i, and with 2 colours the levels are 0 and 255.
				int color = i * 255 / (nColors - 1);
				palette.Entries[i] = Color.FromArgb(255, color, color, color);
			}
			return palette;
		}
		#endregion
		
		#region Web
		static ColorPalette _web = null;

		static void ConvertToWeb(object sender, ImagePixelEventArgs e)
		{
			Color color = e.Color;
			// Mostly transparent pixels map to entry 216, the transparent slot after the cube.
			if (color.A < 128)
			{
				e.ByteValue = 216;
				return;
			}
			// Each channel rounds to the nearest of six levels 0, 51, ... 255; for example, R=200
			// gives (200+25)/51 = 4.
			int nR = (color.R + 25) / 51;
			int nG = (color.G + 25) / 51;
			int nB = (color.B + 25) / 51;
			byte index = (byte)((nR * 6 + nG) * 6 + nB);
			// The palette lists the cube from level 5 down to 0, so the index is mirrored: pure
			// white (5,5,5) gives 215 - 215 = entry 0.
			e.ByteValue = (byte)(215 - index);
		}

		public static ColorPalette Web
		{
			get
			{
				if (_web == null)
					_web = CreateWebColorPalette();
				return _web;
			}
		}

		public static ImagePixelEventHandler ImagePixelConverterToWeb =
			new ImagePixelEventHandler(ConvertToWeb);

		private static ColorPalette CreateWebColorPalette()
		{
			ColorPalette palette = CreateColorPalette(PixelFormat.Format8bppIndexed);

			int n = 0;
			for (int r = 5; r >= 0; r--)
				for (int g = 5; g >= 0; g--)
					for (int b = 5; b >= 0; b--)
					{
						palette.Entries[n] = Color.FromArgb(255, r * 51, g * 51, b * 51);
						n++;
					}
			// Entry 216 is transparent, and the entries after it up to 255 are padded with black.
			palette.Entries[n++] = Color.Transparent;
			for (; n < 256; n++)
				palette.Entries[n] = Color.Black;
			return palette;
		}
		#endregion

		internal static ColorPalette CreateColorPalette(int nColors)
		{
			// Picks the smallest indexed format that holds nColors: 2 gives 1 bit, 3 to 16 give 4
			// bits, and 17 to 256 give 8 bits.
			if (nColors <= 1 || nColors > 256)
				throw new ArgumentOutOfRangeException("nColors");

			if (nColors > 16)
				return CreateColorPalette(PixelFormat.Format8bppIndexed);

			if (nColors > 2)
				return CreateColorPalette(PixelFormat.Format4bppIndexed);

			return CreateColorPalette(PixelFormat.Format1bppIndexed);
		}

		private static ColorPalette CreateColorPalette(PixelFormat format)
		{
			using (Bitmap bmp = new Bitmap(1, 1, format))
			{
				return bmp.Palette;
			}
		}
	}
}
