/*
 * Exports items into a Word document through COM automation by copying a table row or paragraph
 * from a template document and filling it in once per item. Open reads the template, retrying
 * through the options dialog on failure. It then asks for a save path unless the output goes to
 * the clipboard, creates the target document and puts a collapsed caret at its end. Each Write
 * pastes a template item at the caret, replaces its placeholders and picture marker, and moves the
 * caret past it. Close either saves and releases everything through Dispose, or copies the written
 * content to the clipboard.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Word;

namespace DocMaker.DocWriter
{
	public class DocWordWriter : DocWriter
	{
		/// <summary>
		/// Embed yields "Word"; the other modes append the mode name, so Link gives "Word.Link".
		/// </summary>
		public override string Id { get { return _mode==PictureMode.Embed ? "Word" : String.Concat("Word",".",_mode); } }

		public override string ToString()
		{
			string s;
			// Each mode has its own resource key for the display name, and an unlisted mode
			// throws.
			switch( _mode ) {
			case PictureMode.Embed:  s = "DocWordWriter"; break;
			case PictureMode.Link:  s = "DocWordWriterLink"; break;
			case PictureMode.LinkAndEmbed:  s = "DocWordWriterLinkAndEmbed"; break;
			default:  throw new NotImplementedException( "PictureMode."+_mode );
			}
			return Resources.GetString( s );
		}

		#region Feature
		public override bool CanSaveImage { get { return true; } }
		/// <summary>
		/// Only the linked modes keep images as separate files. Embed goes through a temporary file
		/// that Write deletes after inserting it.
		/// </summary>
		public override bool CanChooseImageFormat { get { return IsImageSeparateFile; } }
		public override bool IsImageSeparateFile { get { return _mode!=PictureMode.Embed; } }
		public override bool CanCopyToClipboard { get { return _mode==PictureMode.Embed; } }
		public override int OptionsTab { get { return (int) OptionsForm.OptionsTabId.Word; } }
		#endregion

		#region Picture Mode
		public enum PictureMode {
			Embed,
			Link,
			LinkAndEmbed,
		}
		#endregion

		PictureMode _mode;
		Document worddoc;  // ドキュメント
		Document wordtempl = null;  // テンプレート

		/// <summary>
		/// The caret is a collapsed range at the end of the written content. Write pastes here and
		/// then collapses the caret to the end of what was pasted.
		/// </summary>
		Range caret;  // 挿入位置
		/// <summary>
		/// rngItem is the template item used for entries with an image, and rngItemText is the one
		/// used for text-only entries. After ReadTemplate's fallback both fields can hold the same
		/// object.
		/// </summary>
		Range rngItem;  // 項目
		Range rngItemText;  // 項目テキスト

		#region Ctor
		public DocWordWriter( PictureMode mode )
		{
			_mode = mode;
		}
		#endregion

		public override void Dispose()
		{
			#region 挿入位置
			if( caret != null ) {
				if( System.Runtime.InteropServices.Marshal.IsComObject( caret ) ) System.Runtime.InteropServices.Marshal.ReleaseComObject( caret );
				caret = null;
			}
			#endregion

			#region ドキュメント
			if( worddoc != null ) {
				WordUtil.Close( worddoc, false );
				worddoc = null;
			}
			#endregion

			#region 項目
			if( rngItem != null ) {
				if( System.Runtime.InteropServices.Marshal.IsComObject( rngItem ) ) System.Runtime.InteropServices.Marshal.ReleaseComObject( rngItem );
				// rngItemText may be the same object as rngItem. Clearing it here keeps the block
				// below from releasing that COM object a second time.
				if( rngItemText == rngItem ) {
					rngItemText = null;
				}
				rngItem = null;
			}
			#endregion

			#region 項目テキスト
			if( rngItemText != null ) {
				if( System.Runtime.InteropServices.Marshal.IsComObject( rngItemText ) ) System.Runtime.InteropServices.Marshal.ReleaseComObject( rngItemText );
				rngItemText = null;
			}
			#endregion

			#region テンプレート
			if( wordtempl != null ) {
				WordUtil.Close( wordtempl, false );
				wordtempl = null;
			}
			#endregion

			// Documents are closed without saving, so Close must save before it calls Dispose.
			WordUtil.Quit();  // Word が起動していて、起動前から開いていない場合は終了
		}

		public override bool Open( IWin32Window owner, bool fClipboard )
		{
			#region テンプレート
			// The template must be loaded first, because Write copies its item ranges.
			if( !ReadTemplate(owner) ) {
				return false;
			}
			#endregion

			#region 保存ファイル
			// A null FileName marks clipboard output, and Close relies on that to choose between
			// saving and copying.
			if( fClipboard ) {
				FileName = null;
			}
			else {
				if( !ShowSaveFileDialog(owner,Resources.GetString("FileFilterWord")) ) {
					return false;
				}
			}
			#endregion

			CreateWordDocument();  // 文書を作成
			// In linked modes Write passes AddPicture a path under ImageSubDir. Pointing Word's
			// file-open folder at the save folder gives that path its base.
			if( FileName != null ) {
				string dir = Path.GetDirectoryName( FileName );
				Word.Application wordapp = worddoc.Application;
				wordapp.ChangeFileOpenDirectory( dir );
				if( System.Runtime.InteropServices.Marshal.IsComObject( wordapp ) ) System.Runtime.InteropServices.Marshal.ReleaseComObject( wordapp );
			}
			ResizeImageByProperty = MainForm.IsResizeByProperty( "Word" );
			if( _mode==PictureMode.Embed ) {
				// Embed mode writes its temporary images as BMP. The owner must be an ExportForm
				// or the cast throws.
				ImageCodecInfo = ((ExportForm)owner).GetImageCodec( "image/bmp" );
			}

			return base.Open( owner, fClipboard );
		}

		private void CreateWordDocument()
		{
			#region 文書を作成
			string path = MainForm.WordDocTemplate;
			if( path!=null ) {
				path = path.Trim();
				// A setting that is blank or only whitespace counts as no document template.
				if( path=="" ) path=null;
			}
			if( path!=null ) {
				// 文書テンプレートが指定されている
				worddoc = WordUtil.OpenDocument( path );
				if( FileName!=null ) SaveWordDocument();
			}
			else {
				// 文書テンプレートが指定されていない
				worddoc = WordUtil.CreateDocument( MainForm.WordDocTemplate );
			}
			#endregion

			#region 挿入位置
			// 文章の末尾に挿入位置を設定
			object start = System.Reflection.Missing.Value;
			object end = System.Reflection.Missing.Value;
			// Missing start and end values give the whole document range. Collapsing it to the end
			// puts the caret after any content the document template already has.
			caret = worddoc.Range( ref start, ref end );
			object direction = WdCollapseDirection.wdCollapseEnd;
			caret.Collapse( ref direction );
			#endregion
		}

		protected override void Write( string text, Image img )
		{
			Range caret = this.caret;  // 挿入位置
			
			Range rng;  // 項目
			if( img==null ) {
				rng = rngItemText;  // 項目のテキストをコピー
			}
			else {
				rng = rngItem;  // 項目をコピー
			}
			// The copy goes through the system clipboard, so whatever the user had there is
			// overwritten.
			rng.Copy();
			caret.Paste();

			// After a successful replacement, ExpandToItem resets the caret to the row, or failing
			// that the paragraph, that begins at the caret's start. The next search then covers
			// the whole pasted item again.
			if( WordUtil.ReplaceSpecial(caret,"1",Step.ToString()) ) {
				ExpandToItem( caret );
			}
			if( WordUtil.ReplaceSpecial(caret,"文章",text) ) {
				ExpandToItem( caret );
			}
			if( WordUtil.ReplaceSpecial(caret,"Text",text) ) {
				ExpandToItem( caret );
			}

			// "^g" is Word's find code for a graphic. The single found character is deleted and
			// the picture is inserted in its place.
			if( img!=null && WordUtil.FindSpecial(caret,"^g") ) {
				// picture を置換
				object unit = WdUnits.wdCharacter;
				object count = 1;
				caret.Delete( ref unit, ref count );

				object linkToFile = true;
				object saveWithDoc = true;
				bool fTryDeleteFile = false;
				string path;
				// Embed inserts an unlinked copy of a temporary file. Link links the saved file
				// without storing it in the document. LinkAndEmbed links the file and also stores
				// it in the document.
				switch( _mode ) {
				case PictureMode.Embed:
					linkToFile = false;
					fTryDeleteFile = true;
					path = SaveAsTemporary( img );
					break;
				case PictureMode.Link:
				case PictureMode.LinkAndEmbed:
					if( _mode==PictureMode.Link ) {
						saveWithDoc = false;
					}
					path = Save( img );
					path = Path.Combine( ImageSubDir, path );  // サブディレクトリに
					break;
				default:
					throw new ApplicationException( "Unsupported PictureMode."+_mode );
				}
				InlineShapes inlineShapes = caret.InlineShapes;
				object range = System.Reflection.Missing.Value;
				Word.InlineShape pic = inlineShapes.AddPicture( path, ref linkToFile, ref saveWithDoc, ref range );
				#region 写真のリサイズ
				if( ResizeImageByProperty ) {
					Size resized = MainForm.GetResizedImageSize( img );
					if( !resized.IsEmpty && resized.Width>0 && resized.Height>0 ) {
						// The scale is a percentage taken from the widths and applied to both
						// axes, with a floor of 1. For example, an 800-pixel-wide image resized to
						// 200 gives 25.
						float rate = (float)resized.Width / img.Size.Width * 100;
						rate = Math.Max( rate, 1 );
						pic.ScaleHeight = pic.ScaleWidth = rate;
					}
				}
				#endregion
				if( System.Runtime.InteropServices.Marshal.IsComObject( pic ) ) System.Runtime.InteropServices.Marshal.ReleaseComObject( pic );
				if( System.Runtime.InteropServices.Marshal.IsComObject( inlineShapes ) ) System.Runtime.InteropServices.Marshal.ReleaseComObject( inlineShapes );
				// The temporary file is deleted only after AddPicture has taken it into the
				// document.
				if( fTryDeleteFile ) File.Delete( path );
				ExpandToItem( caret );
			}

			object direction = WdCollapseDirection.wdCollapseEnd;
			caret.Collapse( ref direction );
		}

		public override void Close()
		{
			if( worddoc!=null ) {
				// Dispose runs even when saving fails. SaveWordDocument reports COM errors itself
				// and returns false.
				if( FileName!=null ) {  // ファイルに保存
					try {
						SaveWordDocument();
					}
					finally {
						Dispose();
					}
				}
				else {
					// クリップボードにコピー
					object start = 0;
					object end = caret.End;
					Range rng = worddoc.Range( ref start, ref end );
					rng.Copy();
					if( System.Runtime.InteropServices.Marshal.IsComObject( rng ) ) System.Runtime.InteropServices.Marshal.ReleaseComObject( rng );
				}
			}
			base.Close();
		}

		private bool SaveWordDocument()
		{
			try {
				object filename = FileName;
				object missing = System.Reflection.Missing.Value;
                ((_Document)worddoc).SaveAs(ref filename, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
			}
			catch( System.Runtime.InteropServices.COMException ex ) {
				ObvaDex.Application2.ShowError( MainForm, ex.Message, ex );
				return false;
			}
			return true;
		}

		private bool ReadTemplate( IWin32Window owner )
		{
			if( MainForm==null ) {
				return true;
			}

			// A missing Word installation ends the loop. Any other failure shows an error and the
			// options dialog, and OK retries with the settings it may have changed.
			while( true ) {
				try {
					ReadTemplate( MainForm.WordTemplate );
					return true;
				}
				catch( WordUtil.WordNotFoundException ex ) {  // Word が無い
					ObvaDex.Application2.ShowError( owner, ex.Message, ex );
					return false;
				}
				catch( Exception ex ) {
					MainForm.ShowError( "CannotReadTemplate", ex );
					if( OptionsForm.ShowOptionsForm(owner,MainForm,OptionsTab)!=DialogResult.OK ) {
						return false;
					}
				}
			}
		}

		private void ReadTemplate( string path )
		{
			string templatePath = FindTemplate( path, new string[] { "標準.doc", "Normal.doc" } );
			wordtempl = WordUtil.OpenDocument( templatePath );
			
			object start = 0;
			object end = 0;
			// The item is the first row of the template, or its first paragraph when the template
			// does not start with a table.
			rngItem = wordtempl.Range( ref start, ref end );
			ExpandToItem( rngItem );
			
			// The text-only item is the row or paragraph that starts where the first item ends.
			start = rngItem.End;
			end = rngItem.End;
			try {
				rngItemText = wordtempl.Range( ref start, ref end );
				ExpandToItem( rngItemText );
			}
			catch {
				if( rngItemText!=null && rngItem!=rngItemText ) {
					if( System.Runtime.InteropServices.Marshal.IsComObject( rngItemText ) ) System.Runtime.InteropServices.Marshal.ReleaseComObject( rngItemText );
				}
				// If there is no second item, text-only entries reuse the first item's range.
				rngItemText = rngItem;
			}
		}

		/// <summary>
		/// Collapses the range to its start and widens it to a table row. When the range is not in
		/// a row it stays empty after that step, so the paragraph is used instead.
		/// </summary>
		private void ExpandToItem( Range rng )
		{
			rng.End = rng.Start;
			object unit = WdUnits.wdRow;
			rng.Expand( ref unit );
			if( rng.Start==rng.End ) {
				unit = WdUnits.wdParagraph;
				rng.Expand( ref unit );
			}
		}
	}
}
