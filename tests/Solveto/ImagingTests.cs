/*
 * Checks ImageEditor's 8-bit conversions and EXIF orientation handling on small images in a
 * per-test temp folder. Convert builds a one-row PNG from RGB values, then opens, converts and
 * saves it through the PNG encoder. It reads the saved pixels back masked to RGB, so each test
 * compares colours alone.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Solveto.Drawing.Imaging;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	public class ImagingTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "solveto-img-" + Guid.NewGuid().ToString("N"));

		public ImagingTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { Directory.Delete(dir, true); }

		/// <summary>Opens a PNG of the colours (one row), converts it, saves it with the PNG encoder and reads the saved pixels back.</summary>
		int[] Convert(ImageEditor.ConvertMode mode, params int[] colors)
		{
			// The output is named after the mode, so different modes never overwrite each other.
			string src = Path.Combine(dir, "src.png"), dst = Path.Combine(dir, mode + ".png");
			using (Bitmap b = new Bitmap(colors.Length, 1, PixelFormat.Format24bppRgb)) {
				for (int x = 0; x < colors.Length; x++)
					b.SetPixel(x, 0, Color.FromArgb(colors[x]));
				b.Save(src, ImageFormat.Png);
			}
			using (ImageEditor ed = new ImageEditor()) {
				ed.Open(src);
				ed.ConvertTo(mode);
				// Every mode must end in an indexed 8-bit format.
				Assert.Equal(PixelFormat.Format8bppIndexed, ed.PixelFormat);
				ed.SaveEncoder = ImageEditor.GetEncoderInfo("image/png");
				ed.Save(dst);
			}
			int[] result = new int[colors.Length];
			using (Bitmap b = new Bitmap(dst))
				for (int x = 0; x < result.Length; x++)
					result[x] = b.GetPixel(x, 0).ToArgb() & 0xFFFFFF;
			return result;
		}

		[Fact]
		public void GrayScaleUsesLuminance()
		{
			// Pure red gives gray 0x4C, which is 0.299 of 255 rounded down to 76.
			Assert.Equal(new[] { 0x4C4C4C, 0xFFFFFF }, Convert(ImageEditor.ConvertMode.GrayScale8bpp, 0xFF0000, 0xFFFFFF));
			// A bottom-up bitmap (negative stride, top row white) keeps its top row on top, and the
			// converted image saves with no encoder chosen.
			IntPtr bits = Marshal.AllocHGlobal(8);
			try {
				// The first word is opaque black and the second is -1, all bits set, which is
				// opaque white.
				Marshal.WriteInt32(bits, 0, unchecked((int)0xFF000000));
				Marshal.WriteInt32(bits, 4, -1);
				string dst = Path.Combine(dir, "up.png");
				using (ImageEditor ed = new ImageEditor()) {
					// Scan0 points at the second word and stride -4 steps back, so row 0 is the
					// white pixel and row 1 the black one.
					ed.Image = new Bitmap(1, 2, -4, PixelFormat.Format32bppArgb, bits + 4);
					ed.ConvertTo(ImageEditor.ConvertMode.GrayScale8bpp);
					ed.Save(dst);
				}
				using (Bitmap b = new Bitmap(dst))
					Assert.Equal(new[] { 0xFFFFFF, 0 }, new[] { b.GetPixel(0, 0).ToArgb() & 0xFFFFFF, b.GetPixel(0, 1).ToArgb() & 0xFFFFFF });
			} finally {
				Marshal.FreeHGlobal(bits);
			}
		}

		[Fact]
		public void WebRoundsToTheSafePalette()
		{
			// Each channel goes to the nearest multiple of 0x33: 200 to 204 (0xCC), 10 to 0, 60 to
			// 51 (0x33) and 140 to 153 (0x99).
			Assert.Equal(new[] { 0xCC0000, 0x003399 }, Convert(ImageEditor.ConvertMode.Web8bpp, 0xC80000, 0x0A3C8C));
		}

		[Fact]
		public void AdaptiveKeepsFewColoursExactlyAndTakesASingleColour()
		{
			// With two distinct colours the palette holds them exactly, and repeated pixels map to
			// the same entry.
			Assert.Equal(new[] { 0x123456, 0xABCDEF, 0x123456 }, Convert(ImageEditor.ConvertMode.Adaptive8bpp, 0x123456, 0xABCDEF, 0x123456));
			Assert.Equal(new[] { 0x808080 }, Convert(ImageEditor.ConvertMode.Adaptive8bpp, 0x808080));
		}

		[Fact]
		public void ExifOrientationTurnsThePictureAndDropsTheTag()
		{
			string path = Path.Combine(dir, "o.jpg");
			using (Bitmap b = new Bitmap(4, 2)) {
				MemoryStream m = new MemoryStream();
				b.Save(m, ImageFormat.Jpeg);
				byte[] jpeg = m.ToArray();
				// APP1 Exif segment after SOI: little-endian TIFF, one IFD entry Orientation (0x112) = 6, rotate 90 CW.
				byte[] app1 = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
					(byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0, 0x12, 1, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0 };
				// The APP1 segment is spliced in right after the two-byte SOI marker, ahead of the
				// rest of the JPEG.
				using (FileStream f = File.Create(path)) {
					f.Write(jpeg, 0, 2);
					f.Write(app1, 0, app1.Length);
					f.Write(jpeg, 2, jpeg.Length - 2);
				}
			}
			using (ImageEditor ed = new ImageEditor()) {
				ed.Open(path);
				Assert.Equal(RotateFlipType.Rotate90FlipNone, Exif.GetRotateFlipType(ed.Image));
				// The 4 by 2 picture turns to 2 by 4 and the tag is removed, so a second call
				// changes nothing.
				ed.AdjustExifOrientation();
				Assert.Equal(new Size(2, 4), ed.Image.Size);
				Assert.Null(Exif.GetPropertyItemOrNull(ed.Image, Exif.Tag.Orientation));
				ed.AdjustExifOrientation();
				Assert.Equal(new Size(2, 4), ed.Image.Size);
			}
		}
	}
}
