namespace Solveto.Drawing.Imaging {
    using System;
    using System.Drawing;

    public delegate void ImagePixelEventHandler(object sender, ImagePixelEventArgs e);
    public class ImagePixelEventArgs : EventArgs {
        /// <summary>Color being read/written.</summary>
        public Color Color;
        /// <summary>
        /// 8-bits val to be written.
        /// When set from BitmapReader.Read(), it's the index in the image.
        /// When set from BitmapWriter.Write(), it's the index in the new image, which is also the default value.
        /// </summary>
        public byte ByteValue;

        /// <summary>Maximum number of colors for Adaptive palettes.</summary>
        /// <remarks>Required by <see cref="ColorPaletteConverter"/>.</remarks>
        public int MaxColors;
        /// <summary>>Required by <see cref="ColorPaletteConverter"/>.</summary>
        internal ColorQuantizer ColorQuantizer;

        /// <summary>Converts the Color to a double luminance value.</summary>
        public double ColorLuminance {
            // Weighted sum with the ITU-R BT.601 luma weights, giving 0 to 255 for 8-bit channels.
            get { return Color.R * 0.299 + Color.G * 0.587 + Color.B * 0.114; }
        }
        /// <summary>Converts the Color to a byte luminance value.</summary>
        public byte ColorLuminanceByte {
            // Scales luminance to a palette index in 0..MaxColors-1 with rounding; for MaxColors
            // 256, luminance 128 gives 128. When MaxColors is 0 the result is meaningless, because
            // the cast truncates a negative value.
            get { return (byte)(ColorLuminance * (MaxColors - 1) / 255 + 0.5); }
        }
    }
}
