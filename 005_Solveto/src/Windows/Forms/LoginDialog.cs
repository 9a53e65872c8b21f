/*
 * A modal dialog that asks for a user name and password, with its label and button texts taken
 * from Resources. OK and Cancel carry their own DialogResult, so either one closes the dialog.
 * Read Credential after ShowDialog returns: it builds a NetworkCredential from the two boxes only
 * when the result is OK.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace Solveto.Windows.Forms {
	/// <summary>
	/// ユーザー名とパスワードを尋ねるダイアログ (プロキシのログイン)。
	/// </summary>
	public class LoginDialog : Form {
		private TextBox textUser = new TextBox();
		private TextBox textPassword = new TextBox();

		public LoginDialog() {
			Label labelUser = new Label();
			Label labelPassword = new Label();
			Button buttonOK = new Button();
			Button buttonCancel = new Button();
			labelUser.Text = Resources.GetString("LoginUserName");
			labelUser.SetBounds(12, 15, 80, 20);
			textUser.SetBounds(96, 12, 180, 20);
			labelPassword.Text = Resources.GetString("LoginPassword");
			labelPassword.SetBounds(12, 43, 80, 20);
			textPassword.SetBounds(96, 40, 180, 20);
			// The password box shows an asterisk for each character typed.
			textPassword.PasswordChar = '*';
			buttonOK.Text = Resources.GetString("LoginOK");
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.SetBounds(120, 72, 75, 23);
			buttonCancel.Text = Resources.GetString("LoginCancel");
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.SetBounds(201, 72, 75, 23);
			Controls.AddRange(new Control[] { labelUser, textUser, labelPassword, textPassword, buttonOK, buttonCancel });
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			ClientSize = new Size(288, 107);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>入力された資格情報。キャンセルされたときは null。</summary>
		public NetworkCredential Credential {
			get {
				// Until the dialog has closed with OK, including before it is shown, the result is
				// not OK and this returns null.
				if(DialogResult != DialogResult.OK) return null;
				return new NetworkCredential(textUser.Text, textPassword.Text);
			}
		}
	}
}
