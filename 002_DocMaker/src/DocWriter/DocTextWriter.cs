/*
 * Exports only the item texts, one per line, to a text file, or to the clipboard through
 * DocStreamWriter's string buffer when FileName is null.
 */
using System.Windows.Forms;

namespace DocMaker.DocWriter
{
    public class DocTextWriter : DocStreamWriter
    {
		public override string Id
		{
			get
			{
				return "TextOnly";
			}
		}

        public override string ToString()
        {
            return Resources.GetString("DocTextWriter");
        }

        /// <summary>
        /// Because this is false, DocWriter.Write never builds an image for this writer, and Write
        /// here ignores img.
        /// </summary>
        public override bool CanSaveImage
        {
            get
            {
                return false;
            }
        }

		public override bool CanChooseImageFormat
		{
			get
			{
				return false;
			}
		}

        public override bool IsImageSeparateFile
        {
            get
            {
                return false;
            }
        }

		public override bool CanCopyToClipboard
        {
            get
            {
                return true;
            }
        }

        public override int OptionsTab
        {
            get
            {
                return (int) OptionsForm.OptionsTabId.Text;
            }
        }

        /// <summary>
        /// 出力先を開きます。
        /// </summary>
        public override bool Open(IWin32Window owner, bool fClipboard)
        {
            // A null FileName makes DocStreamWriter.Open buffer the text in memory and makes Close
            // copy the result to the clipboard.
            if (fClipboard)
            {
                FileName = null;
			}
			else if ( !ShowSaveFileDialog(owner, Resources.GetString("FileFilterText") ))
			{
				return false;
			}
            return base.Open(owner, fClipboard);
        }

        protected override void Write(string text, System.Drawing.Image img)
        {
            if (this.MainForm.TextAutoNumber)
            {
                // With numbering on, step 2 and "Save" give the line "2. Save".
                text = Step + ". " + text;
            }
            _writer.WriteLine(text);
        }
    }
}
