/*
 * A text box whose browse action opens a file-open dialog seeded with the current text and writes
 * the chosen path back into the text on OK. The extension, filter and start folder come from the
 * public properties, and each falls back to a protected default when its property is null or
 * empty. A subclass can set those defaults, and it can adjust the dialog through the
 * OnBrowse(OpenFileDialog) hook before the dialog is shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObvaDex {
	/// <summary>
	/// Summary description for FileTextBox.
	/// </summary>
	public class FileTextBox : ObvaDex.ReferTextBox {
		private string _DefaultExt;
		private string _Filter;
		private string _InitialDirectory;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FileTextBox() {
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


		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		[DefaultValue(null)]
		public string DefaultExt {
			get { return _DefaultExt; }
			set { _DefaultExt = value; }
		}
		[Localizable(true), DefaultValue(null)]
		public string Filter {
			get { return _Filter; }
			set { _Filter = value; }
		}
		[DefaultValue(null)]
		public string InitialDirectory {
			get { return _InitialDirectory; }
			set { _InitialDirectory = value; }
		}

		/// <summary>
		/// Subclasses set these as fallbacks; each is applied only when the matching public
		/// property is null or empty at browse time.
		/// </summary>
		protected string DefaultDefaultExt;
		protected string DefaultFilter;
		protected string DefaultInitialDirectory;
		protected override void OnBrowse(object sender, EventArgs e) {
			using (OpenFileDialog dlg = new OpenFileDialog()) {
				dlg.DefaultExt = DefaultExt;
				dlg.Filter = Filter;
				dlg.InitialDirectory = InitialDirectory;

				// An empty string counts as unset, so Filter = "" still gets DefaultFilter.
				if ((dlg.DefaultExt == null) || (0 == dlg.DefaultExt.Length)) {
					dlg.DefaultExt = DefaultDefaultExt;
				}
				if ((dlg.Filter == null) || (0 == dlg.Filter.Length)) {
					dlg.Filter = DefaultFilter;
				}
				if ((dlg.InitialDirectory == null) ||
							(0 == dlg.InitialDirectory.Length)) {
					dlg.InitialDirectory = DefaultInitialDirectory;
				}

				// Seeding FileName with the current text lets the dialog start at the file already
				// entered.
				dlg.FileName = this.Text;
				// Called after the fallbacks are applied and before ShowDialog, so an override
				// sees the final settings and can replace them.
				OnBrowse(dlg);

				// On anything but OK the text is left unchanged.
				if (DialogResult.OK != dlg.ShowDialog(FindForm()))
					return;

				this.Text = dlg.FileName;
			} // using dlg
		}

		protected virtual void OnBrowse(OpenFileDialog dlg) { }
	}
}
