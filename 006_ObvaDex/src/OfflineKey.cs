namespace ObvaDex {
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Net.NetworkInformation;
	using System.Windows.Forms;

	/// <summary>
	/// Shows this machine's ids, with which the user asks for an offline key.
	/// </summary>
	public class OfflineKey : Form {
		/// <summary>
		/// Shows the offline-key button in the Register dialog and accepts offline-style keys.
		/// </summary>
		public static bool AllowOfflineKey = false;

		/// <summary>
		/// The adapter addresses of this machine, 12 hex digits each, in the system's order.
		/// </summary>
		public static IEnumerable MachineIds {
			get {
				ArrayList ids = new ArrayList();
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()) {
					byte[] a = ni.GetPhysicalAddress().GetAddressBytes();
					if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && a.Length == 6 && Array.Exists(a, b => b != 0)) {
						ids.Add(BitConverter.ToString(a).Replace("-", ""));
					}
				}
				return ids;
			}
		}
		/// <summary>
		/// The first machine id; empty when the machine has no adapter address.
		/// </summary>
		public static string MachineId {
			get {
				foreach (string id in MachineIds) {
					return id;
				}
				return "";
			}
		}

		public OfflineKey() {
			Label l = new Label();
			l.Text = Resources.GetString("OfflineKeyText");
			l.SetBounds(12, 12, 296, 44);
			TextBox t = new TextBox();
			t.Multiline = true;
			t.ReadOnly = true;
			t.ScrollBars = ScrollBars.Vertical;
			t.Text = string.Join(Environment.NewLine, (string[])((ArrayList)MachineIds).ToArray(typeof(string)));
			t.SetBounds(12, 60, 296, 64);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(233, 134, 75, 23);
			Controls.AddRange(new Control[] { l, t, ok });
			AcceptButton = CancelButton = ok;
			Text = Resources.GetString("OfflineKeyTitle");
			ClientSize = new Size(320, 168);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}
	}
}
