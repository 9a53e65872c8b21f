/*
 * Holds one GDI+ image at a time and owns it: every replacement, whether through Image, Open or a
 * conversion, disposes the previous image and the cached BitmapReader before storing the new one,
 * and then raises ImageChanged. A conversion builds a new Bitmap from the current image and
 * assigns it back through Image, which clears Path. The new Bitmap is either redrawn through
 * Graphics or filled pixel by pixel by a BitmapReader writing into a BitmapWriter under a palette
 * and converter. Saving takes its encoder from the list GDI+ reports: one picked by save-dialog
 * filter position, one set explicitly, or the image's own raw format. The EXIF helpers either
 * rotate the pixels in memory or pass JPEG transformation parameters at save time, and drop the
 * orientation tag when they apply a rotation.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Text;

namespace Solveto.Drawing.Imaging {
	public class ImageEditor : IDisposable {
		public ImageEditor() {
		}

        // IDisposable
        public void Dispose() {
            // Passing null disposes the image and the reader, but it raises no ImageChanged and
            // leaves Path as it was.
            SetImageCore(null);
        }

		// propiedades
		private string TraceCategory {
			get { return "ImageEditor"; }
		}
		/// <summary>
		/// Owned by the editor and disposed on replacement, so callers must not keep using an image
		/// after handing the editor another one.
		/// </summary>
		private Image _image = null;

        /// <summary>
        /// Indicates whether the current Image is of certain format or not.
        /// </summary>
        /// <param name="format">format to compare with the current Image format.</param>
        /// <returns>true if the current Image format is the same as the specified one.</returns>
		public bool Is(ImageFormat format) {
			Image img = this.Image;
			// A missing image yields false rather than throwing.
			return img != null && img.RawFormat.Guid == format.Guid;
		}

        /// <summary>
        /// Gets the current Image, or throws <see cref="ArgumentNullException"/>
        /// if not available.
        /// </summary>
        /// <exception cref="ArgumentNullException">The current Image is not available.</exception>
        public Image ImageOrThrow {
            get {
                Image img = this.Image;
                if (img == null)
                    throw new ArgumentNullException("image");
                return img;
            }
        }

        /// <summary>
		/// Gets or sets the image in the editor.
		/// </summary>
		public Image Image {
			get { return _image; }
			set {
                // This is a reference check: assigning the instance already held is a no-op, which
                // keeps SetImageCore from disposing the image it is about to store.
                if (_image == value)  // value has not changed
                    return;
					
                SetImageCore(value);
				// Path is cleared after the new image is stored and before the event fires, so
				// handlers already see Path as null.
				_path = null;
                OnImageChanged();
			}
		}
		private string _path;
			
        private void SetImageCore(Image value) {
            // Nulling the cached reader makes the next GetReader build a fresh one for the new
            // image instead of resetting the old one.
            DisposeReader();
            if (_image != null)
                _image.Dispose();
            _image = value;
        }
		public event EventHandler ImageChanged;
        private void OnImageChanged() {
            if (ImageChanged != null)
                ImageChanged(this, EventArgs.Empty);
        }

		/// <summary>
		/// Gets the path of the image on the Editor, or <c>null</c>
		/// if the image was loaded by using <see cref="Image"/>.
		/// </summary>
		public string Path {
			get { return _path; }
		}
		/// <summary>
		/// Opens an image for editing.
		/// </summary>
		/// <param name="path">path to image file to be opened.</param>
		public void Open(string path) {
			// Image.FromFile runs before SetImageCore, so a load failure leaves the current image
			// and Path untouched; GDI+ also keeps the file open while the loaded image lives.
			SetImageCore(Image.FromFile(path));
			_path = path;
            OnImageChanged();
		}

		/// <summary>
		/// Allow the Editor to open a file when it's dropped in a control.
		/// </summary>
		/// <param name="control">control to register.</param>
		public void RegisterAsDropTarget(Control control) {
			control.AllowDrop = true;
			control.DragEnter += new DragEventHandler(OnDragEnter);
			control.DragDrop += new DragEventHandler(OnDragDrop);
		}
        private void OnDragEnter(object sender, DragEventArgs e) {
            // GetData returns null when no file list is being dragged, and then Effect stays at
            // None.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files != null && files.Length > 0)
                e.Effect = DragDropEffects.Copy;
        }
        private void OnDragDrop(object sender, DragEventArgs e) {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Only the first dropped file is opened; the others are ignored.
            if (files != null && files.Length > 0)
                this.Open(files[0]);
        }

        /// <summary>
        /// Gets or sets the ImageCodecInfo used when calling Image.Save()
        /// </summary>
        public ImageCodecInfo SaveEncoder {
            get {
                // With no encoder chosen, saving falls back to the encoder of the format the image
                // was loaded in (PNG for an in-memory bitmap, such as ConvertTo or a PixelFormat change
                // makes), which throws NotSupportedException if GDI+ has no encoder for it.
                if (_saveEncoder == null)
                    return this.GetRawFormatEncoder();
                return _saveEncoder;
            }
            set { _saveEncoder = value; }
        }
        private ImageCodecInfo _saveEncoder;
		public void Save(string path) {
            // The encoder is resolved first; without an explicit one this also throws when there
            // is no image.
            ImageCodecInfo encoder = SaveEncoder;
			ImageOrThrow.Save(path, encoder, null);
		}
        public DialogResult Save(IWin32Window owner) {
            using (SaveFileDialog dlg = CreateSaveFileDialog()) {
                DialogResult result = dlg.ShowDialog(owner);
                if (result != DialogResult.OK)
                    return result;
                // FilterIndex is 1-based while the codec array is 0-based, so choosing filter 2
                // picks codecs[1]. This lines up only because SetFilter lists the encoders in the
                // same order GetImageEncoders returns them.
                SaveEncoder = GetEncoderInfo(dlg.FilterIndex - 1);
                Save(dlg.FileName);
            }
            return DialogResult.OK;
        }

        public static SaveFileDialog CreateSaveFileDialog() {
            SaveFileDialog dlg = new SaveFileDialog();
            // Guid.Empty matches no codec, so the first filter entry is preselected.
            SetFilter(dlg, Guid.Empty);
            return dlg;
        }
        public void SetFilter(SaveFileDialog dlg) {
            // This is null for an image that was not opened from a file, leaving the name box
            // empty.
            dlg.FileName = this.Path;
            ImageCodecInfo rawFormat = this.GetRawFormatEncoder();
            // This throws NotSupportedException when GDI+ has no encoder for the image's raw
            // format.
            SetFilter(dlg, rawFormat.FormatID);
        }
        public static void SetFilter(FileDialog dlg, Guid defaultFileFormat) {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            StringBuilder filter = new StringBuilder();
            int n = 0;
            // This stays 0 when no codec matches, which selects the first entry.
            int defaultFilterIndex = 0;
            foreach (ImageCodecInfo codec in codecs) {
                if (filter.Length > 0)
                    filter.Append("|");
                // Each codec adds a "description (extensions)|extensions" pair, and the pairs are
                // joined by '|'. This gives the alternating label and pattern form that
                // FileDialog.Filter expects.
                filter.Append(codec.FormatDescription);
                filter.Append(" (");
                filter.Append(codec.FilenameExtension);
                filter.Append(")|");
                filter.Append(codec.FilenameExtension);

                if (defaultFileFormat == codec.FormatID)
                    defaultFilterIndex = n;
                n++;
            }

            dlg.Filter = filter.ToString();
            // The +1 turns the 0-based codec position into the 1-based FilterIndex.
            dlg.FilterIndex = defaultFilterIndex + 1;
        }
        public PixelFormat PixelFormat {
            get { return this.Image.PixelFormat; }
            set {
                if (value == this.PixelFormat)
                    return;
                // Redraws the image into a new bitmap of the requested format through Graphics.
                // Graphics.FromImage cannot draw into indexed formats, so those must go through
                // ConvertTo instead.
                this.Image = CreateBitmap(value, true);
            }
        }
        public bool IsIndexed {
            get { return (this.PixelFormat & PixelFormat.Indexed) != 0; }
        }

        public enum ConvertMode {
            None,
            Windows8bpp,
            GrayScale8bpp,
            Web8bpp,
            Adaptive8bpp,
        }

        /// <summary>
        /// Any mode other than None goes through the Image setter, so the old image is disposed,
        /// Path is cleared and ImageChanged is raised.
        /// </summary>
        public void ConvertTo(ConvertMode convert) {
            if (convert == ConvertMode.None)
                return;
            this.Image = CreateBitmap(convert);
        }

        private Bitmap CreateBitmap(ConvertMode convert) {
            // One args object is reused for every pixel callback; in the adaptive case it also
            // carries the quantizer to the converter.
            ImagePixelEventArgs e = new ImagePixelEventArgs();
            switch (convert) {
                case ConvertMode.None:              return this.CreateBitmap(ImageOrThrow.PixelFormat, true);
                case ConvertMode.GrayScale8bpp:     return this.CreateBitmap(PixelFormat.Format8bppIndexed, ColorPalettes.GrayScale, ColorPalettes.ImagePixelConverterToGrayScale, e);
                case ConvertMode.Web8bpp:           return this.CreateBitmap(PixelFormat.Format8bppIndexed, ColorPalettes.Web, ColorPalettes.ImagePixelConverterToWeb, e);
                case ConvertMode.Adaptive8bpp:
                    // The quantizer reads the image through the cached reader to build its
                    // palette. The copy pass then calls GetReader again, which resets the same
                    // reader so it starts over from the first pixel.
                    e.ColorQuantizer = new ColorQuantizer(this.GetReader());
                    return this.CreateBitmap(PixelFormat.Format8bppIndexed, e.ColorQuantizer.CreateColorPalette(), ColorQuantizer.ImagePixelConverter, e);
                // Modes without a case here throw NotSupportedException naming the mode.
                default: throw new NotSupportedException("ImageEditorConvert." + convert.ToString());
            }
        }
        private Bitmap CreateBitmap(PixelFormat format, ColorPalette palette, ImagePixelEventHandler converter) {
            return this.CreateBitmap(format, palette, converter, new ImagePixelEventArgs());
        }
        private Bitmap CreateBitmap(PixelFormat format, ColorPalette palette, ImagePixelEventHandler converter, ImagePixelEventArgs e)
        {
            // Only indexed formats are accepted, because the result is filled with palette indices
            // under the given palette.
            if ((format & PixelFormat.Indexed) == 0)
                throw new ArgumentOutOfRangeException("format");

            // The pixels are not drawn through Graphics here, because the writer fills them in.
            Bitmap bmp = this.CreateBitmap(format, false);
            // The palette is set before any pixel is written, so the written indices refer to it.
            bmp.Palette = palette;

            BitmapReader src = this.GetReader();
            // The using block disposes the writer before the bitmap is returned.
            using (BitmapWriter dst = new BitmapWriter(bmp)) {
                src.WriteTo(dst, converter, e);
            }
            return bmp;
        }
        internal Bitmap CreateBitmap(PixelFormat format, bool fCopyContents) {
            Image image = ImageOrThrow;
            int width = image.Width;
            int height = image.Height;
            // The new bitmap has the source's pixel width and height in the requested format.
            Bitmap bmp = new Bitmap(width, height, format);
            if (fCopyContents) {
                using (Graphics g = Graphics.FromImage(bmp)) {
                    g.PageUnit = GraphicsUnit.Pixel;
                    // Giving an explicit width and height in pixels maps the source exactly onto
                    // the new bitmap, whatever resolution the source image records.
                    g.DrawImage(image, 0, 0, width, height);
                }
            }
            return bmp;
        }

        private BitmapReader _reader;
        /// <summary>
        /// One reader is cached per editor and rewound on each call, so a second GetReader moves
        /// the position of any caller still holding it.
        /// </summary>
        public BitmapReader GetReader() {
            if (_reader == null)
                _reader = new BitmapReader(this);
            else
                _reader.Reset();
            return _reader;
        }
        public void DisposeReader() {
            if (_reader != null) {
                _reader.Dispose();
                _reader = null;
            }
        }

        public ImageCodecInfo GetRawFormatEncoder() {
            // An in-memory bitmap has no encoder of its own and takes PNG's, as Image.Save(path) does.
            return GetEncoderInfo(Is(ImageFormat.MemoryBmp) ? ImageFormat.Png.Guid : ImageOrThrow.RawFormat.Guid);
        }
        public static ImageCodecInfo GetEncoderInfo(int index) {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            // The index follows GetImageEncoders order, as SetFilter lists it; an out-of-range
            // index throws IndexOutOfRangeException.
            return codecs[index];
        }
        public static ImageCodecInfo GetEncoderInfo(string mimeType) {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs) {
                // This is an exact, case-sensitive match, and the first codec found is returned.
                if (codec.MimeType == mimeType)
                    return codec;
            }
            throw new NotSupportedException(string.Format("Encoder for MIME {0} not supported", mimeType));
        }
        public static ImageCodecInfo GetEncoderInfo(Guid formatID) {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs) {
                if (codec.FormatID == formatID)
                    return codec;
            }
            // It throws instead of returning null, so SetFilter and GetRawFormatEncoder pass the
            // failure on to their callers.
            throw new NotSupportedException(string.Format("Encoder for GUID {0} not supported", formatID));
        }

        /// <summary>
        /// Maps a RotateFlipType to JPEG Transformation encoder parameters, one per value in order;
        /// for example, Rotate90FlipX gives Rotate90 followed by FlipHorizontal. Types that add no
        /// value, as well as RotateNoneFlipNone, return null so Save runs without parameters.
        /// </summary>
        private static EncoderParameters GetEncoderParameters(RotateFlipType type) {
            System.Collections.ArrayList encoderValues = new System.Collections.ArrayList();
            switch (type) {
                case RotateFlipType.Rotate90FlipNone: encoderValues.Add(EncoderValue.TransformRotate90); break;
                case RotateFlipType.Rotate180FlipNone: encoderValues.Add(EncoderValue.TransformRotate180); break;
                case RotateFlipType.Rotate270FlipNone: encoderValues.Add(EncoderValue.TransformRotate270); break;
                case RotateFlipType.RotateNoneFlipX: encoderValues.Add(EncoderValue.TransformFlipHorizontal); break;
                case RotateFlipType.Rotate90FlipX:
                    encoderValues.Add(EncoderValue.TransformRotate90);
                    encoderValues.Add(EncoderValue.TransformFlipHorizontal);
                    break;
                case RotateFlipType.Rotate180FlipX: encoderValues.Add(EncoderValue.TransformFlipVertical); break;
                case RotateFlipType.Rotate270FlipX:
                    encoderValues.Add(EncoderValue.TransformRotate90);
                    encoderValues.Add(EncoderValue.TransformFlipVertical);
                    break;
                case RotateFlipType.RotateNoneFlipNone: break;
            }
            if (encoderValues.Count == 0)
                return null;

            EncoderParameters result = new EncoderParameters(encoderValues.Count);
            System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Transformation;
            for (int i = 0; i < encoderValues.Count; i++) {
                EncoderValue encoderValue = (EncoderValue)encoderValues[i];
                // The Transformation parameter takes the EncoderValue as a long.
                result.Param[i] = new EncoderParameter(encoder, (long)encoderValue);
            }
            return result;
        }

        public void AdjustExifOrientation() {
            Image image = ImageOrThrow;
            RotateFlipType flipType;
            try {
                int tag_orientation = Exif.GetIntValue(image, Exif.Tag.Orientation);
                flipType = Exif.GetRotateFlipType(tag_orientation);
            } catch (ArgumentException) {
                return;
            }
            if (flipType == RotateFlipType.RotateNoneFlipNone)
                return;
            // Rotates the pixels in place and drops the orientation tag, so viewers do not rotate
            // the result again.
            image.RotateFlip(flipType);
            image.RemovePropertyItem((int)Exif.Tag.Orientation);
            // The image instance is unchanged, so the event is raised directly and Path is kept.
            this.OnImageChanged();
        }

        public bool CanAdjustExifOrientationOnSave {
            // GDI+ applies Transformation parameters only through its JPEG encoder.
            get { return Is(ImageFormat.Jpeg); }
        }
        public EncoderParameters GetEncoderParametersToAdjustExifOrientation() {
            return GetEncoderParameters(Exif.GetRotateFlipType(ImageOrThrow));
        }
        public DialogResult SaveAdjustExifOrientation(IWin32Window owner) {
            using (SaveFileDialog dlg = new SaveFileDialog()) {
                this.SetFilter(dlg);
                DialogResult result = dlg.ShowDialog(owner);
                if(result != DialogResult.OK)
                    return result;
                // Only the chosen file name is used. The encoder stays the raw-format one
                // whichever filter was selected.
                SaveAdjustExifOrientation(dlg.FileName);
            }
            return DialogResult.OK;
        }
        public void SaveAdjustExifOrientation(string path) {
            Image image = ImageOrThrow;
            EncoderParameters e = GetEncoderParametersToAdjustExifOrientation();
            // The tag is removed only when a transformation will be applied, and it is removed
            // from the in-memory image as well as from the saved file.
            if (e != null)
                image.RemovePropertyItem((int)Exif.Tag.Orientation);
            image.Save(path, GetRawFormatEncoder(), e);
        }
	}
}
