/*
 * Builds an RTF document in a RichTextBox. Each Write appends the item's text as a line and pastes
 * its image through the clipboard. Close saves the box's RTF to FileName, or puts it on the
 * clipboard when FileName is null, and then disposes the box.
 */
using System.IO;
using System.Text;
using System.Windows.Forms;


namespace DocMaker.DocWriter
{
    public class DocRtfWriter : DocWriter
    {
		/// <summary>
		/// Open creates a box only when none is set, and Dispose releases the box and clears this
		/// field.
		/// </summary>
		public RichTextBox RichTextBox;

		public override string Id
		{
			get
			{
				return "Rtf";
			}
		}

        public override string ToString()
        {
            return Resources.GetString("DocRtfWriter");
        }

        public override bool CanSaveImage
        {
            get
            {
                return true;
            }
        }

		/// <summary>
		/// Images are pasted into the document, not saved with a chosen codec.
		/// </summary>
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
            // Clipboard mode leaves FileName null, which Close checks to choose between the file
            // and the clipboard.
            if (fClipboard)
            {
                FileName = null;
            }
            else if (!ShowSaveFileDialog(owner, Resources.GetString("FileFilterRtf")))
            {
                return false;
            }

            if (RichTextBox == null)
            {
                RichTextBox = new RichTextBox();
            }

            return base.Open(owner, fClipboard);
        }

        protected override void Write(string text, System.Drawing.Image img)
        {
            if (this.MainForm.TextAutoNumber)
            {
                // For example, Step 3 and "Click OK" give "3. Click OK" followed by a newline.
                text = Step + ". " + text + "\n";
            }
            else
            {
                text = text + "\n";
            }
            RichTextBox.AppendText(text);

            if (img != null)
            {
                // The image goes in by placing it on the clipboard and pasting. The clipboard is
                // emptied afterwards, so whatever it held before the export is gone.
                NorneRio.Clipboard.SetDataObject(img);
                RichTextBox.Paste();
                NorneRio.Clipboard.EmptyClipboard();
                // The newline puts the next item's text below the image.
                RichTextBox.AppendText("\n");
            }
        }

        public override void Close()
        {
			if (RichTextBox != null)
			{
				try
				{
					if (FileName != null)
					{
						StreamWriter w = new StreamWriter(FileName);
						if ( w == null )
							return ;
						w.Write(RichTextBox.Rtf);
						w.Close();
					}
					else
					{
                        DataObject data = new DataObject(DataFormats.Rtf, RichTextBox.Rtf);
						NorneRio.Clipboard.SetDataObject(data);
					}
				}
				finally
				{
					// Dispose runs even if writing fails and sets RichTextBox to null, so the
					// Dispose in base.Close finds nothing left to release.
					Dispose();
				}
			}
			base.Close();
        }

		public override void Dispose()
		{
			if (RichTextBox != null)
			{
				RichTextBox.Dispose();
				RichTextBox = null;
			}
		}
    }
}
