/*
 * Base for a document kept in one file: it holds the file name, a dirty flag and the dialog
 * filter, and adds New, Open, Save, Save As and Exit to a menu. Handlers find the owning form,
 * show a dialog where needed, and end in the virtual NewFile(), OpenFile(path) and SaveFile(path).
 * A subclass overrides those to load or write data; the base versions only reset the dirty flag
 * and file name.
 */
using System;
using System.Windows.Forms;

namespace ObvaDex
{
	/// <summary>
	/// ドキュメント管理
	/// </summary>
	public abstract class FileDocument
	{
		protected string _filter;
		protected string _fileName;
		protected bool _isDirty = false;
		public FileDocument(string filter) {
			_filter = filter;
		}
		public string FileName {
			get { return _fileName; }
			set { _fileName = value; }
		}
		public virtual bool IsDirty {
			get { return _isDirty; }
			set { _isDirty = value; }
		}

		/// <summary>
		/// The five items take positions 0 to 4, which OnFilePopup relies on. When the menu already
		/// held items (more than 5 now), a second separator divides them from Exit, which goes
		/// last.
		/// </summary>
		public void AddStandardFileMenuItems(MenuItem menu) {
			menu.Popup += new EventHandler(OnFilePopup);

			Menu.MenuItemCollection items = menu.MenuItems;
			items.Add(0, new MenuItem("新規作成(&N)", new System.EventHandler(NewFile), Shortcut.CtrlN));
			items.Add(1, new MenuItem("開く(&O)...", new System.EventHandler(OpenFile), Shortcut.CtrlO));
			items.Add(2, new MenuItem("上書き保存(&S)", new System.EventHandler(SaveFile), Shortcut.CtrlS));
			items.Add(3, new MenuItem("名前を付けて保存(&A)...", new System.EventHandler(SaveFileAs)));
			items.Add(4, new MenuItem("-"));
			if (items.Count > 5) {
				items.Add(new MenuItem("-"));
			}
			items.Add(new MenuItem("終了(&X)", new System.EventHandler(Quit)));
		}
		private void OnFilePopup(object sender, System.EventArgs e) {
			Menu menu = (Menu)sender;
			Menu.MenuItemCollection items = menu.MenuItems;
			// Save and Save As are enabled only while there are unsaved changes.
			items[2].Enabled = items[3].Enabled = IsDirty;
		}
		public void NewFile(object sender, System.EventArgs e) {
			NewFile(FindForm(sender));
		}
		public virtual void NewFile(System.Windows.Forms.IWin32Window owner) {
			NewFile();
		}
		public virtual void NewFile() {
			IsDirty = false;
			FileName = null;
		}
		public void OpenFile(object sender, System.EventArgs e) {
			OpenFile(FindForm(sender));
		}
		public void OpenFile(System.Windows.Forms.IWin32Window owner) {
			using (OpenFileDialog dialog = this.CreateOpenFileDialog()) {
				if (dialog.ShowDialog(owner) != DialogResult.OK) {
					return;
				}
				OpenFile(dialog.FileName);
			}
		}
		public virtual void OpenFile(string path) {
			IsDirty = false;
			FileName = path;
		}
		/// <summary>
		/// Does nothing when unchanged, saves in place when a name is known, and otherwise asks for
		/// one as Save As does.
		/// </summary>
		public void SaveFile(object sender, System.EventArgs e) {
			if (!IsDirty) {
				return;
			}
			if (FileName != null) {
				SaveFile(FileName);
				return;
			}
			SaveFile(FindForm(sender));
		}
		public void SaveFileAs(object sender, System.EventArgs e) {
			SaveFile(FindForm(sender));
		}
		public void SaveFile(System.Windows.Forms.IWin32Window owner) {
			using (SaveFileDialog dialog = this.CreateSaveFileDialog()) {
				if (dialog.ShowDialog(owner) != DialogResult.OK) {
					return;
				}
				SaveFile(dialog.FileName);
				// Set again after saving, so the name is kept even if an override of
				// SaveFile(path) does not set it.
				FileName = dialog.FileName;
			}
		}
		public virtual void SaveFile(string path) {
			IsDirty = false;
			FileName = path;
		}
		protected virtual OpenFileDialog CreateOpenFileDialog() {
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = _filter;
			return dialog;
		}
		protected virtual SaveFileDialog CreateSaveFileDialog() {
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = _filter;
			return dialog;
		}
		public void Quit(object sender, System.EventArgs e) {
			FindForm(sender).Close();
		}
		/// <summary>
		/// A menu item is not a control, so its form is reached through the main menu; any other
		/// sender gives null.
		/// </summary>
		static protected System.Windows.Forms.Form FindForm(object sender) {
			Control c = sender as Control;
			if (c != null) {
				return c.FindForm();
			}
			Menu m = sender as Menu;
			if (m != null) {
				return m.GetMainMenu().GetForm();
			}
			return null;
		}
	}
}
