/*
 * A file-name text box preset for WAV sounds that starts browsing in the media folder and shows
 * files inside it by their path relative to that folder.
 */
namespace ObvaDex {
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Sound ファイル名テキスト
	/// </summary>
	public class SoundFileTextBox : FileTextBox {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public SoundFileTextBox() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			DefaultDefaultExt = "wav";
			DefaultFilter = "サウンド (*.wav)|*.wav";
			DefaultInitialDirectory = NorneRio.Sound.MediaFolder;
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
		#endregion
		public override string Text {
			get {
				return base.Text;
			}
			// A backslash is appended before matching so a sibling folder is not cut: with media
			// C:\Media, C:\Media\a.wav becomes a.wav but C:\Media2\b.wav stays whole.
			set {
				string fileName = value;
				string media = NorneRio.Sound.MediaFolder;
				if (!media.EndsWith("\\")) {
					media += "\\";
				}
				if (fileName != null && fileName.StartsWith(media)) {
					fileName = fileName.Substring(media.Length);
				}
				base.Text = fileName;
			}
		}
	}
}
