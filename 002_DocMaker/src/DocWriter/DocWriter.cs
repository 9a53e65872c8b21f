/*
 * Defines the shared export pipeline and helpers for the document writers. A caller opens a
 * writer, passes each CaptureItem to Write(CaptureItem), and finally calls Close.
 * Write(CaptureItem) builds and resizes the image, hands the text and image to the subclass's
 * Write, and advances Step. The base also names, converts and saves image files, prepares an image
 * subfolder next to the output file, and finds templates in a culture-specific folder under
 * Templates. DocStreamWriter adds a text stream that targets either a file or an in-memory buffer
 * copied to the clipboard.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Globalization;

using DocMakerHook;
using Word;

namespace DocMaker.DocWriter
{
    /// <summary>
    /// Writerの虚基底です。
    /// </summary>
    public abstract class DocWriter : IDisposable
    {
        /// <summary>
        /// DocImageWriter uses this to choose between one image file or the clipboard and a folder
        /// of files.
        /// </summary>
        public bool SingleMode = false;
        /// <summary>
        /// When off, Write(CaptureItem) skips image creation; SetImageSubDirFormat sets it.
        /// </summary>
        public bool SaveImage = true;
        public string FileName = null;
        /// <summary>
        /// A 1-based item number used for numbering and image file names. Open resets it and each
        /// Write(CaptureItem) increments it.
        /// </summary>
        public int Step = 1;
        public bool ShowAfterClose = false;

        /// <summary>
        /// DocHtmlWriter.Open sets this; when true, ResizeImage keeps full-size bitmaps.
        /// </summary>
        protected bool ResizeImageByProperty = false;

        // 画像ファイルの名前。
        private ImageCodecInfo _ImageCodecInfo = null;
        /// <summary>
        /// The ImageCodecInfo setter derives this, for example ".JPG", and Save uses it in file
        /// names.
        /// </summary>
        private string ImageExtension = null;
        protected string ImageDir = null;
        /// <summary>
        /// ImageSubDir is the subfolder name relative to the output file, and ImageDir is its full
        /// path. DocImageWriter instead sets ImageDir directly to a chosen folder.
        /// </summary>
        protected string ImageSubDir = null;

        public abstract string Id
        {
            get;
        }

        public MainForm MainForm
        {
            get
            {
                return MainForm.Current;
            }
        }

        public CaptureOptions CaptureOptions
        {
            get
            {
                return this.MainForm.CaptureOptions;
            }
        }

        public virtual bool CanSaveImage
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanChooseImageFormat
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsImageSeparateFile
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasMultipleImageFiles
        {
            get
            {
                // By default there are several files exactly when images are stored separately;
                // DocImageWriter overrides this.
                return IsImageSeparateFile;
            }
        }

        public virtual bool CanCopyToClipboard
        {
            get
            {
                return false;
            }
        }

        public virtual int OptionsTab
        {
            get
            {
                // -1 means no options tab belongs to this writer.
                return -1;
            }
        }

        /// <summary>
        /// 出力先を開きます。
        /// </summary>
        public virtual bool Open(IWin32Window owner, bool fClipboard)
        {
            // Restarting at 1 lets the same writer be reused for another export.
            Step = 1;
            return true;
        }

        /// <summary>
        /// １オブジェクトを出力します。
        /// </summary>
        /// <param name="item">オブジェクト。</param>
        public void Write(CaptureItem item)
        {
            // 画像を取得します。
            Image img = null;
            // An image is created only when the format can hold one and saving is enabled.
            if (CanSaveImage && SaveImage) {
                img = item.CreateImage(this.CaptureOptions);
            }

            try {
                // ResizeImage may return a new image or null, so its result replaces img before
                // the subclass sees it. The finally block disposes what is left, so a subclass
                // must not keep the image after its Write returns.
                img = ResizeImage(img);
                Write(item.Text, img);
            } finally {
                if (img != null) {
                    img.Dispose();
                }
            }
            // Step advances for every item, with or without an image.
            Step++;
        }

        protected abstract void Write(string text, Image img);

        public virtual void Close()
        {
            // In folder mode DocImageWriter sets FileName to the folder, so the folder opens
            // instead.
            if (FileName != null && ShowAfterClose) {
                Show(FileName);
            }
            Dispose();
        }

        public virtual void Dispose()
        {
        }

        protected void Show(string path)
        {
            // The path is quoted so that spaces stay in one argument, and a failure to start the
            // viewer is reported to the user rather than thrown.
            try {
                // Mono's shell execute opens no viewer for a document or folder: xdg-open does.
                System.Diagnostics.Process.Start("xdg-open", "\"" + path + "\"");
            } catch (Exception err) {
                this.MainForm.ShowError("CannotOpenFile", err);
            }
        }

        public ImageCodecInfo ImageCodecInfo
        {
            get
            {
                return _ImageCodecInfo;
            }
            set
            {
                _ImageCodecInfo = value;
                // Setting null also clears the extension.
                ImageExtension = _ImageCodecInfo != null ? GetImageExtension(_ImageCodecInfo) : null;
            }
        }

        /// <summary>
        /// Takes the first pattern of the codec's list and drops its leading asterisk, keeping its
        /// case; for example "*.JPG;*.JPEG;*.JPE;*.JFIF" gives ".JPG".
        /// </summary>
        private static string GetImageExtension(ImageCodecInfo codec)
        {
            string ret = codec.FilenameExtension;
            int idx = ret.IndexOf(';');
            if ( idx >= 0 )
            {
                ret = ret.Substring(0, idx);
            }
            if ( ret[0] == '*' )
            {
                ret = ret.Substring(1);
            }

            return ret;
        }

        /// <summary>
        /// A null format turns image saving off. Otherwise images go to a subfolder next to
        /// FileName, named by format with {0} as the output file's base name. For example, FileName
        /// C:\doc\Report.htm and format "{0}_files" give ImageSubDir Report_files and ImageDir
        /// C:\doc\Report_files. FileName must already be set.
        /// </summary>
        public void SetImageSubDirFormat(string format, bool fClear)
        {
            if ( format == null )
            {
                // 画像をまとめて画像ファイルを使用する。
                ImageDir = ImageSubDir = null;
                SaveImage = false;
                return ;
            }

            // まとめて画像ファイルを作成しない。
            string dir = Path.GetDirectoryName(FileName);
            string fileName = Path.GetFileName(FileName);
            string baseName = Path.GetFileNameWithoutExtension(fileName);

            ImageSubDir = String.Format(format, baseName);
            ImageDir = Path.Combine(dir, ImageSubDir);

            SaveImage = true;

            // When fClear is set, only the files of an existing folder are deleted and subfolders
            // are left; a missing folder is created.
            if (Directory.Exists(ImageDir))
            {
                if (fClear)
                {
                    DirectoryInfo di = new DirectoryInfo(ImageDir);
                    foreach (FileInfo fi in di.GetFiles())
                    {
                        fi.Delete();
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(ImageDir);
            }
        }

        protected bool ShowSaveFileDialog(IWin32Window owner, string filter)
        {
            using (SaveFileDialog dlg = new SaveFileDialog()) {
                dlg.Filter = filter;
                // Any result other than Cancel sets FileName; on cancel, FileName keeps its old
                // value.
                if (dlg.ShowDialog(owner) == DialogResult.Cancel) {
                    return false;
                }
                FileName = dlg.FileName;
            }
            return true;
        }

        protected bool ShowSaveFileDialog(IWin32Window owner)
        {
            // The codec's pattern list serves as both label and pattern, so ImageCodecInfo must be
            // set first.
            ImageCodecInfo codec = ImageCodecInfo;
            return ShowSaveFileDialog(owner, Resources.GetString("FileFilterImageName") + " (" + codec.FilenameExtension + ")|" + codec.FilenameExtension);
        }

        private Image ResizeImage(Image img)
        {
            if (img == null)
                return null;

            // In this mode the HTML writer scales through tag attributes instead, so the bitmap
            // stays at full size.
            if (ResizeImageByProperty)
                return img;


            Size siz = this.MainForm.GetResizedImageSize(img);
            // An empty size means no resize. A non-positive width or height drops the image, and
            // writers then handle the item as having none.
            if ( siz.IsEmpty )
                return img;
            else if ( siz.Width <= 0 || siz.Height <= 0 )
            {
                img.Dispose();
                return null;
            }

            // The scaled copy replaces the original, which is disposed here, so the caller owns
            // only the returned image.
            Image new_img = new Bitmap(img, siz);
            img.Dispose();
            return new_img;
        }

        protected string Save(Image img)
        {
            if ( img == null )
                return null;

            // Only the file name is returned, not the full path, so HTML can link to it relative
            // to the page.
            string fileName = this.MainForm.GetImageFileName(Step, ImageExtension);
            Save(img, Path.Combine(ImageDir, fileName));
            return fileName;
        }

        protected string SaveAsTemporary(Image img)
        {
            if ( img == null )
                return null;

            // GetTempFileName creates an empty file, which Save overwrites; removing it afterwards
            // is up to the caller.
            string path = Path.GetTempFileName();
            Save(img, path);
            return path;
        }

        protected void Save(Image img, string path)
        {
            // For BMP output with this MainForm flag on, a non-indexed image that is not already
            // 32bppRgb is redrawn onto a 32bppRgb bitmap before saving. Indexed images, 32bppRgb
            // images and all other codecs are saved as they are.
            if ( this.MainForm.ForcePhotoshopCompatible
                    && ImageCodecInfo.MimeType == "image/bmp"
                    && (img.PixelFormat & PixelFormat.Indexed) == 0 )
            {
                if (img.PixelFormat != PixelFormat.Format32bppRgb)
                {
                        using (Bitmap new_img = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppRgb))
                        {
                            using (Graphics g = Graphics.FromImage(new_img))
                            {
                                g.DrawImage(img, 0, 0);
                            }
                            new_img.Save(path, ImageCodecInfo, null);
                        }
                        return ;
                }
            }

            img.Save(path, ImageCodecInfo, null);
        }

        public static string TemplateDirectory
        {
            get
            {
                return GetTemplateDirectory(CultureInfo.CurrentUICulture);
            }
        }

        private static string GetTemplateDirectory(CultureInfo culture)
        {
            // Names are tried from most to least specific, for example en-US, 1033, en and then en
            // again for en-US. The first existing folder wins; if none exists, the root itself is
            // used.
            return FindSubDirectory(TemplateRootDirectory, culture.Name, culture.LCID.ToString(), culture.TwoLetterISOLanguageName, "en");
        }

        private static string FindSubDirectory(string root, params string[] names)
        {
            foreach ( string name in names )
            {
                string target = Path.Combine(root, name);
                // The invariant culture (LANG=C under Mono) has an empty name, which is the root itself.
                if ( name.Length > 0 && Directory.Exists(target) )
                    return target;
            }

            return root;
        }

        private static string TemplateRootDirectory
        {
            get
            {
                // The Templates folder beside the executable comes first, then one two levels up
                // if that exists. If neither exists, the first path is returned anyway, and later
                // lookups find no files there.
                string exeDirectory = System.Windows.Forms.Application.StartupPath;
                string templatesDirectory = Path.Combine(exeDirectory, "Templates");
                if (Directory.Exists(templatesDirectory) == false)
                {
                    // バージョン管理下でのデバッグ時用
                    DirectoryInfo srcDirectory = new DirectoryInfo(Path.Combine(exeDirectory, @"..\..\Templates"));
                    if (srcDirectory.Exists)
                    {
                        templatesDirectory = srcDirectory.FullName;
                    }
                }
                return templatesDirectory;
            }
        }

        /// <summary>
        /// Makes a path relative to TemplateDirectory with a case-insensitive prefix compare. A
        /// separator is appended first so that Templates/english does not match Templates/en. For
        /// example, /app/Templates/en/Normal.htm gives Normal.htm; other paths come back unchanged.
        /// </summary>
        public static string StripTemplateDirectory(string path)
        {
            string dir = TemplateDirectory;
            int len = dir.Length;
            if (dir[len - 1] != Path.DirectorySeparatorChar && dir[len - 1] != Path.AltDirectorySeparatorChar)
            {
                dir += Path.DirectorySeparatorChar;
                len++;
            }
            if (String.Compare(dir, 0, path, 0, len, true) == 0)
            {
                return path.Substring(len);
            }
            return path;
        }

        /// <summary>
        /// A blank or whitespace path means the default templates. A rooted path is used only if it
        /// exists. A relative path is tried under TemplateDirectory as given and then by its bare
        /// file name there. Anything else throws FileNotFoundException.
        /// </summary>
        protected string FindTemplate(string path, params string[] defaultTemplates)
        {
            if (path != null)
            {
                path = path.Trim();
                if (path.Length == 0)
                    path = null;
            }

            if (path == null)
            {
                return FindDefaultTemplate(defaultTemplates);
            }

            if (Path.IsPathRooted(path))
            {
                if (File.Exists(path))
                {
                    return path;
                }
            }
            else
            {
                string baseDir = TemplateDirectory;

                string fullPath = Path.Combine(baseDir, path);
                if (File.Exists(fullPath))
                {
                    return fullPath;
                }

                fullPath = Path.Combine(baseDir, Path.GetFileName(path));
                if (File.Exists(fullPath))
                {
                    return fullPath;
                }
            }

            throw new FileNotFoundException();
        }

        /// <summary>
        /// The first existing name in the list wins, so earlier names take priority.
        /// </summary>
        private string FindDefaultTemplate(params string[] defaultTemplates)
        {
            string baseDir = TemplateDirectory;
            foreach (string file in defaultTemplates)
            {
                string path = Path.Combine(baseDir, file);
                if ( File.Exists(path) )
                    return path;
            }

            throw new FileNotFoundException();
        }

    }



    public abstract class DocStreamWriter : DocWriter
    {
        /// <summary>
        /// Null until Open, and Close sets it back to null.
        /// </summary>
        protected TextWriter _writer;
        /// <summary>
        /// This must be set before Open; DocHtmlWriter sets it from its template's charset.
        /// </summary>
        protected System.Text.Encoding Encoding = System.Text.Encoding.Default;

        /// <summary>
        /// 出力先を開きます。
        /// </summary>
        public override bool Open(IWin32Window owner, bool fClipboard)
        {
            // Clipboard mode buffers in a StringWriter; file mode creates FileName or overwrites
            // it.
            if (fClipboard)
            {
                _writer = new StringWriter();
            }
            else
            {
                _writer = new StreamWriter(FileName, false, Encoding);
            }
            return base.Open(owner, fClipboard);
        }

        public override void Close()
        {
            if ( _writer != null )
            {
                _writer.Close();
                // A null FileName marks clipboard mode, so the writer is the StringWriter created
                // in Open, and its text goes to the clipboard.
                if ( FileName == null )
                {
                    StringBuilder builder = ((StringWriter) _writer).GetStringBuilder();
                    NorneRio.Clipboard.SetDataObject(builder.ToString());
                }
                _writer = null;
            }
            base.Close();
        }
    }
}
