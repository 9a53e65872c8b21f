/*
 * Writes captured items as an HTML page built from a template file. Open reads the template, asks
 * for the output file, opens the stream and writes the part before the item block. Each Write
 * fills one item block with the step number, encoded text and, when an image was saved, its
 * relative path and size. Close writes the part after the block. The template's declared charset
 * becomes the shared Encoding, so the template must be read before DocStreamWriter.Open creates
 * the output stream.
 */
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Text.RegularExpressions;


namespace DocMaker.DocWriter
{
    public class DocHtmlWriter : DocStreamWriter
    {
		public override string Id
		{
			get
			{
				return "Html";
			}
		}

        public override string ToString()
        {
            return Resources.GetString("DocHtmlWriter");
        }

        public override bool CanSaveImage
        {
            get
            {
                return true;
            }
        }

		public override bool CanChooseImageFormat
		{
			get
			{
				return true;
			}
		}

        public override bool IsImageSeparateFile
        {
            get
            {
                return true;
            }
        }

        public override bool CanCopyToClipboard
        {
            get
            {
                return false;
            }
        }

        public override int OptionsTab
        {
            get
            {
                return (int) OptionsForm.OptionsTabId.Html;
            }
        }

        // ----------------------------------------------
        // テンプレートのための正規表現たち
        // ----------------------------------------------
        static Regex reHtmlCharset = new Regex(@"(?si)(?:(?<=<meta\s+http-equiv\s*=\s*[""']Content-Type[""']\s*content\s*=\s*[""']text/html;\s*charset\s*=\s*)(?<charset>[^""']*)(?=(?:[""'])[^>]*>)|(?<=<meta\s+content\s*=\s*[""']text/html;\s*charset\s*=\s*)(?<charset>[^""']*)(?=(?:[""'])\s*http-equiv\s*=\s*[""']Content-Type[""'][^>]*>))", RegexOptions.Compiled);
        /// <summary>
        /// Greedy pre pushes the match to the last ItemStart marker in the text, item runs to the
        /// last ItemEnd after it, and post takes the rest. Singleline mode lets .* cross lines.
        /// </summary>
        static Regex reHtmlItem = new Regex(@"(?si)^(?<pre>.*)(?:<!--ClickRec:ItemStart-->\s*(?<item>.*)<!--ClickRec:ItemEnd-->)(?<post>.*)", RegexOptions.Compiled);
        /// <summary>
        /// Lookbehind and lookahead match only the value of an img tag's quoted src, so Replace
        /// swaps the value and keeps the quotes and the rest of the tag. The width and height
        /// patterns work alike but also accept unquoted values.
        /// </summary>
        static Regex reHtmlImgSrc = new Regex(@"(?si)(?<=<img\s+(?:[^>]+\s+)*src\s*=[""'])([^""']+)(?=[""'][^>]*>)", RegexOptions.Compiled);
        static Regex reHtmlImgWidth = new Regex(@"(?si)(?<=<img\s+(?:[^>]+\s+)*width\s*=[""']?)([^""'\s>]+)(?=[""']?[^>]*>)", RegexOptions.Compiled);
        static Regex reHtmlImgHeight = new Regex(@"(?si)(?<=<img\s+(?:[^>]+\s+)*height\s*=[""']?)([^""'\s>]+)(?=[""']?[^>]*>)", RegexOptions.Compiled);



        private string HtmlPre;
        /// <summary>
        /// HtmlItem serves items with a saved image, HtmlTextItem items without one; both are
        /// format strings after CheckItemTemplate.
        /// </summary>
        private string HtmlItem, HtmlTextItem;
        private string HtmlPost;


        /// <summary>
        /// 出力先を開きます。
        /// </summary>
        public override bool Open(IWin32Window owner, bool fClipboard)
        {
            // テンプレートをよみにいきます。
            if (ReadTemplate(owner) == false)
            {
                return false;
            }

            // The dialog sets FileName, which base.Open needs to create the StreamWriter; a
            // template failure has already stopped the export before this point.
            if (!ShowSaveFileDialog(owner, this.ToString() + " (*.htm)|*.htm"))
            {
                return false;
            }

            if (base.Open(owner, fClipboard) == false)
            {
                return false;
            }

            _writer.Write(HtmlPre);

            // When on, images are saved at full size and only the tag's width and height are
            // scaled, because DocWriter.ResizeImage skips its bitmap resize.
            ResizeImageByProperty = this.MainForm.IsResizeByProperty("Html");

            return true;
        }

        protected override void Write(string text, System.Drawing.Image img)
        {
            text = HttpUtility.HtmlEncode(text);

            // Save writes the image under ImageDir and returns only its file name.
            string path = ( img != null ) ? Save(img) : null;

            if ( path != null )
            {
                System.Drawing.Size siz = img.Size;
                if (ResizeImageByProperty)
                {
                    // タグへの挿入と同じくサイズを合わせることにする。
                    System.Drawing.Size resized = this.MainForm.GetResizedImageSize(img);
                    if ( !resized.IsEmpty && resized.Width > 0 && resized.Height > 0 )
                        siz = resized;
                }
                // {0} is the step, {1} the encoded text, {2} the image path relative to the page
                // (ImageSubDir joined with a forward slash), {3} the width and {4} the height.
                _writer.Write(string.Format(HtmlItem, Step, text, ImageSubDir + "/" + path, siz.Width, siz.Height));
            }
            else
            {
                _writer.Write(string.Format(HtmlTextItem, Step, text));
            }
        }

        public override void Close()
        {
            _writer.Write(HtmlPost);
            base.Close();
        }

        private bool ReadTemplate(IWin32Window owner)
        {
            if (this.MainForm == null)
                return true;

            while (true)
            {
                try
                {
                    ReadTemplate(this.MainForm.HtmlTemplate);
                }
                catch (System.Exception err)
                {
                    // A FileNotFoundException from FindTemplate or the missing-marker exception
                    // shows the error and then the HTML options tab. OK retries with the possibly
                    // changed path; any other result cancels the export.
                    MainForm.Current.ShowError("CannotReadTemplate", err);
                    if ( OptionsForm.ShowOptionsForm(owner, this.MainForm, this.OptionsTab) != DialogResult.OK )
                        return false;
                    continue ;
                }
                return true;
            }
        }

        private void ReadTemplate(string path)
        {
            path = FindTemplate(path, "標準.htm", "Normal.htm");

            string html;

            Encoding = System.Text.Encoding.Default;

            StreamReader r = new StreamReader(path, Encoding);
            try
            {
                html = r.ReadToEnd();
            }
            finally
            {
                r.Close();
                r = null;
            }

            // 与えられたテンプレートが指定するエンコードで再読込。
            Match match = reHtmlCharset.Match(html);
            // The match value is only the charset name, for example content="text/html;
            // charset=utf-8" gives "utf-8", in either attribute order. The file is reread in that
            // encoding, and Encoding stays set, so the page is written in the charset it declares.
            if ( match != null && match.Success )
            {
                string charset = match.Value;

                try
                {
                    // An unknown charset name throws here and is swallowed, which keeps the first
                    // text and the default Encoding.
                    Encoding = System.Text.Encoding.GetEncoding(charset);
                    r = new StreamReader(path, Encoding);
                    html = r.ReadToEnd();
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    if ( r != null )
                    {
                        r.Close();
                    }
                }
            }

            // テンプレートを解析。
            match = reHtmlItem.Match(html);
            // Without the ItemStart and ItemEnd markers there is no item block, so the export
            // stops with an error.
            if (match == null || !match.Success)
            {
                throw new System.ApplicationException(Resources.GetString("HtmlTemplateNoMark"));
            }
            HtmlPre = match.Groups["pre"].Value;
            HtmlItem = HtmlTextItem = match.Groups["item"].Value;
            HtmlPost = match.Groups["post"].Value;

            // If another block comes before the last one, the earlier block becomes the image item
            // and the last stays the text item. pre is cut back to before the earlier block, so
            // text between the two blocks is dropped.
            match = reHtmlItem.Match(HtmlPre);
            if (match != null && match.Success)
            {
                HtmlPre = match.Groups["pre"].Value;
                HtmlItem = match.Groups["item"].Value;
            }
            HtmlItem = CheckItemTemplate(HtmlItem);
            HtmlTextItem = CheckItemTemplate(HtmlTextItem);
        }

        /// <summary>
        /// Turns sample content into placeholders: every "1" becomes the step, both sample words
        /// become the text, and img src, width and height values become the path and size. For
        /// example, &lt;p&gt;1 Text&lt;/p&gt;&lt;img src="a.png" width=200&gt; becomes &lt;p&gt;{0}
        /// {1}&lt;/p&gt;&lt;img src="{2}" width={3}&gt;. Replacing "1" first does not affect those
        /// attributes, because their whole values are replaced afterwards.
        /// </summary>
        private string CheckItemTemplate(string item)
        {
            item = item.Replace("1", "{0}");
            item = item.Replace("文章", "{1}");
            item = item.Replace("Text", "{1}");
            item = reHtmlImgSrc.Replace(item, "{2}");
            item = reHtmlImgWidth.Replace(item, "{3}");
            item = reHtmlImgHeight.Replace(item, "{4}");
            return item;
        }
    }
}
