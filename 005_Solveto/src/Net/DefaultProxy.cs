using System;
using System.Drawing;
using System.Net;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Solveto.Net {
	/// <summary>
	/// The proxy every request of this library goes through: the one the user set in the
	/// customize dialog (kept in the user's registry), else the system's, with the proxy login
	/// given after a 407.
	/// </summary>
	public class DefaultProxy {
		private const string KeyName = @"Software\Solveto\Proxy";
		private static NetworkCredential _credentials = null;

		public static NetworkCredential ProxyCredentials {
			set { _credentials = value; }
		}

		public static void Initialize(WebRequest request) {
			request.Proxy = Proxy;
		}

		public static void Initialize(HttpWebClientProtocol client) {
			client.Proxy = Proxy;
		}

		private static IWebProxy Proxy {
			get {
				string address = Address;
				IWebProxy proxy = address == null || address.Length == 0 ? WebRequest.DefaultWebProxy : new WebProxy(address, true);
				if(_credentials != null && proxy != null) proxy.Credentials = _credentials;
				return proxy;
			}
		}

		private static string Address {
			get {
				using(RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName)) {
					return key == null ? null : (string)key.GetValue("Address");
				}
			}
			set {
				using(RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName)) {
					key.SetValue("Address", value);
				}
			}
		}

		/// <summary>
		/// Asks for the proxy server (host:port; empty = the system's proxy).
		/// </summary>
		public static void ShowCustomizeDialog(IWin32Window owner) {
			using(Form form = new Form()) {
				Label label = new Label();
				TextBox address = new TextBox();
				Button ok = new Button();
				Button cancel = new Button();
				form.Text = Resources.GetString("ProxyTitle");
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
				form.ClientSize = new Size(360, 90);
				label.Text = Resources.GetString("ProxyAddress");
				label.SetBounds(10, 10, 340, 16);
				address.Text = Address;
				address.SetBounds(10, 30, 340, 20);
				ok.Text = Resources.GetString("LoginOK");
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(190, 60, 75, 23);
				cancel.Text = Resources.GetString("LoginCancel");
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(275, 60, 75, 23);
				form.Controls.AddRange(new Control[] { label, address, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if(form.ShowDialog(owner) == DialogResult.OK) {
					Address = address.Text.Trim();
				}
			}
		}
	}
}
