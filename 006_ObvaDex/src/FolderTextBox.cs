using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObvaDex {
	/// <summary>
	/// Summary description for FolderTextBox.
	/// </summary>
	public class FolderTextBox : ObvaDex.ReferTextBox {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FolderTextBox() {
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Opens a folder picker seeded with the current text and writes the chosen folder back
		/// only on OK, so cancelling leaves the text unchanged.
		/// </summary>
		protected override void OnBrowse(object sender, EventArgs e) {
			using (NorneRio.FolderDialog dlg = new NorneRio.FolderDialog()) {
				dlg.FolderName = this.Text;

				// FindForm() makes the dialog modal to the containing form; it returns null if the
				// box is not yet on a form.
				if (DialogResult.OK != dlg.ShowDialog(FindForm())) return;

				this.Text = dlg.FolderName;
			} // using dlg
		}

	} // FolderTextBox
}
