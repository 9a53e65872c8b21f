/*
 * Exports only the captured images. In single mode they go to one image file or to the clipboard;
 * otherwise each item gets a numbered file in a chosen folder. Open picks the destination and sets
 * FileName or ImageDir, and Write then saves each item's image there and skips items that have
 * none.
 */
using System;

using NorneRio;

namespace DocMaker.DocWriter
{
    public class DocImageWriter : DocWriter
    {
		public override string Id
		{
			get
			{
				return "ImageOnly";
			}
		}

        public override string ToString()
        {
            return Resources.GetString("DocImageWriter");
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
                return false;
            }
        }

        public override bool HasMultipleImageFiles
        {
            get
            {
                return !SingleMode;
            }
        }

        /// <summary>
        /// Clipboard export is offered only in single mode.
        /// </summary>
        public override bool CanCopyToClipboard
        {
            get
            {
                return SingleMode;
            }
        }

        /// <summary>
        /// 出力先を開きます。
        /// </summary>
        public override bool Open(System.Windows.Forms.IWin32Window owner, bool fClipboard)
        {
            if (SingleMode)
            {
                // In single mode the clipboard choice clears FileName, which later tells Write to
                // copy the image rather than save it.
                if ( fClipboard )
                {
                    this.FileName = null;
                }
                else if ( !ShowSaveFileDialog(owner) )
                {
                    return false;
                }
            }
            else
            {
                // ImageDir receives the numbered files, and FileName points at the same folder, so
                // Close can open the folder when ShowAfterClose is set.
                using (FolderDialog dlg = new FolderDialog())
                {
                    dlg.Title = Resources.GetString("ImageFolderTitle");
                    if ( dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return false;
                    }
                    ImageDir = dlg.FolderName;
                    FileName = ImageDir;
                }
            }

            return base.Open(owner, fClipboard);
        }

        protected override void Write(string text, System.Drawing.Image img)
        {
            // Text-only items produce nothing here, though Step still advances in DocWriter.Write.
            if (img == null)
            {
                return ;
            }

            if (SingleMode == false)
            {
                Save(img);
            }
            else if (this.FileName != null)
            {
                // In single mode every item saves to this same path, so each later image replaces
                // the earlier file.
                string path = this.FileName;
                if ( this.MainForm.ImageExtLowerCase )
                {
                    // The extension is lowered and put back, for example Shot.PNG becomes
                    // Shot.png.
                    string ext = System.IO.Path.GetExtension(path).ToLower();
                    path = System.IO.Path.ChangeExtension(path, ext);
                }
                Save(img, path);
            }
            else
            {
                Clipboard.SetDataObject(img, true);
            }
        }
    }
}
