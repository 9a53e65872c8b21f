using System;
using System.Windows.Forms;

namespace NorneRio {
	/// <summary>
	/// Folder picker; the WinForms FolderBrowserDialog (Mono's here) does the work.
	/// </summary>
	public class FolderDialog : IDisposable {
		private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

		public string Title {
			set { dialog.Description = value; }
		}

		/// <summary>
		/// The chosen folder; set before ShowDialog, the folder the picker starts in.
		/// </summary>
		public string FolderName {
			get { return dialog.SelectedPath; }
			set { dialog.SelectedPath = value; }
		}

		public DialogResult ShowDialog(IWin32Window owner) {
			return dialog.ShowDialog(owner);
		}

		public void Dispose() {
			dialog.Dispose();
		}
	}
}
