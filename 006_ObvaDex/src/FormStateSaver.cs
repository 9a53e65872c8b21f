/*
 * Remembers a form's bounds and window state in the per-user registry and restores them. Assigning
 * the form hooks its Load, Closed, move, resize and Disposed events plus the static
 * display-settings event. Load reads the saved string, Closed writes it, each move or resize calls
 * SaveStates, and disposing the form detaches every handler. The stored value is a comma-separated
 * string of left, top, width, height and window state. Each restore or display change pulls a
 * Normal window back inside a monitor's work area.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using NorneRio;
using System.Text;

namespace ObvaDex {
	public partial class FormStateSaver {
		/// <summary>
		/// Registry value name used when the caller passes null.
		/// </summary>
		private const string DefaultKeyName = "Position";

		private string KeyName;
		/// <summary>
		/// Value writes this rectangle rather than form.Bounds, and Value's setter assigns it.
		/// </summary>
		private Rectangle LastNormalClientRectangle;
		public bool HideWhenMinimized = false;
		private FormWindowState LastWindowState = FormWindowState.Normal;
		private FormWindowState LastWindowStateBeforeMinimize = FormWindowState.Normal;

		public FormStateSaver(Form form, string keyName) {
			KeyName = (keyName != null) ? keyName : DefaultKeyName;
			Form = form;
		}
		public FormStateSaver(Form form) : this(form, null) { }

		public static FormStateSaver Attach(Form form, string keyName) {
			return new FormStateSaver(form, keyName);
		}

		public static FormStateSaver Attach(Form form) {
			return Attach(form, null);
		}

		[Obsolete("Use Attach() instead")]
		public static FormStateSaver Add(Form form) {
			return Attach(form);
		}

		private Form _form;
		private Form Form {
			get { return _form; }
			// Handlers are removed from the old form before the new one is hooked, so reassigning
			// never leaves duplicate subscriptions; removal works with a fresh delegate because
			// delegates for the same method and target compare equal.
			set {
				if (Form != null) {
					Form.Load -= new EventHandler(OnFormLoad);
					Form.Closed -= new EventHandler(OnFormClosed);
					Form.LocationChanged -= new EventHandler(OnClientRectangleChanged);
					Form.SizeChanged -= new EventHandler(OnClientRectangleChanged);
					Form.Disposed -= new EventHandler(OnFormDisposed);

					// SystemEvents is static and holds this handler until it is removed, so it is
					// removed when the form is disposed.
					SystemEvents.DisplaySettingsChanged -= new EventHandler(OnDisplaySettingsChanged);
				}

				_form = value;

				if (value != null) {
					Form.Load += new EventHandler(OnFormLoad);
					Form.Closed += new EventHandler(OnFormClosed);
					Form.LocationChanged += new EventHandler(OnClientRectangleChanged);
					Form.SizeChanged += new EventHandler(OnClientRectangleChanged);
					Form.Disposed += new EventHandler(OnFormDisposed);

					SystemEvents.DisplaySettingsChanged += new EventHandler(OnDisplaySettingsChanged);
				}
			}
		}

		private void OnFormLoad(object sender, EventArgs e) { Load(); }
		private void OnFormClosed(object sender, EventArgs e) { Save(); }
		/// <summary>
		/// Setting Form to null runs the setter's unhook path, including the static
		/// DisplaySettingsChanged handler.
		/// </summary>
		private void OnFormDisposed(object sender, EventArgs e) { Form = null; }
		private void OnClientRectangleChanged(object sender, EventArgs e) {
			SaveStates();
		}
		private void OnDisplaySettingsChanged(object sender, EventArgs e) {
			// Guards against a display change with no form attached, since EnsureInMonitor throws
			// on a null form.
			if (null == Form) {
				return;
			}
			EnsureInMonitor();
		}

		public event EventHandler Minimized;

		private void OnFormStateChanged() {
			Form form = Form;
			FormWindowState state = form.WindowState;

			switch (state) {
				case FormWindowState.Minimized: {
					if (HideWhenMinimized) {
						Form.Visible = false;
					}
					if (null != Minimized) {
						Minimized(this, EventArgs.Empty);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Does nothing unless the form is minimized; it makes the form visible again, because
		/// HideWhenMinimized may have hidden it, then clamps it onto a monitor.
		/// </summary>
		public void RestoreFromMinimized() {
			if (Form.WindowState == FormWindowState.Minimized) {
				Form.Visible = true;
				Form.WindowState = LastWindowStateBeforeMinimize;
				EnsureInMonitor();
			}
		}

		public void Activate() {
			RestoreFromMinimized();
			Form.Activate();
		}

		/// <summary>
		/// Returns false without touching the form when the value is missing or malformed. A null
		/// from GetValue makes Split throw, and bad numbers or too few parts throw in Value's
		/// setter before any form property is set; this catch handles all of these.
		/// </summary>
		public bool Load() {
			try {
				RegistryKey key = Application2.UserAppDataRegistry;
				Value = (string)key.GetValue(KeyName);
			} catch {
				return false; // not registered or corrupted
			}

			return true;
		}

		/// <summary>
		/// SaveStates runs first so the latest bounds are recorded before the string is built.
		/// </summary>
		public void Save() {
			SaveStates();
			string value = Value;
			RegistryKey key = Application2.UserAppDataRegistry;
			key.SetValue(KeyName, value);
		}

		public string Value {
			get {
				Form form = Form;

				StringBuilder value = new StringBuilder();
				value.Append(LastNormalClientRectangle.Left); value.Append(",");
				value.Append(LastNormalClientRectangle.Top); value.Append(",");
				value.Append(LastNormalClientRectangle.Width); value.Append(",");
				value.Append(LastNormalClientRectangle.Height); value.Append(",");
				value.Append(form.WindowState.ToString());

				return value.ToString();
			}
			set {
				Form form = Form;
				// Example: "100,50,800,600,Maximized" gives bounds at (100,50), size 800x600 and
				// state Maximized.
				string[] parts = value.Split(',');
				Rectangle bounds = new Rectangle(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
				FormWindowState state = (FormWindowState)Enum.Parse(typeof(FormWindowState), parts[4]);

				// The form is switched to Normal before Bounds is assigned, so the bounds apply to
				// the normal window, and the saved state is applied afterwards.
				form.WindowState = FormWindowState.Normal;
				form.Bounds = bounds;
				LastNormalClientRectangle = bounds;
				form.WindowState = state;
				EnsureInMonitor();
			}
		}

		public void EnsureInMonitor() {
			Form form = Form;
			if (null == form) {
				throw new NullReferenceException("Form");
			}
			// Only a Normal window is moved; maximized and minimized windows are left where they
			// are.
			if (form.WindowState != FormWindowState.Normal) {
				return;
			}

			Rectangle rect = new Rectangle(form.Location, form.Size);
			Monitor monitor = NorneRio.Monitor.Find(rect, NorneRio.Monitor.FindDefault.NEAREST);
			if (null == monitor) {
				return;
			}

			Rectangle bounds = monitor.Work;

			// The window is shrunk to fit the work area first, so the shifts below can always
			// bring it fully inside. Example: work area x 0..1920 and a window at x=1800 with
			// width 400 give extra = 1920 - 2200 = -280, so x becomes 1520.
			int extra = bounds.Width;
			if (rect.Width > extra) {
				rect.Width = extra;
			}
			extra = bounds.Height;
			if (rect.Height > extra) {
				rect.Height = extra;
			}

			extra = bounds.Right - rect.Right;
			if (extra < 0) {
				rect.Offset(extra, 0);
			}
			extra = bounds.Left - rect.Left;
			if (extra > 0) {
				rect.Offset(extra, 0);
			}
			extra = bounds.Bottom - rect.Bottom;
			if (extra < 0) {
				rect.Offset(0, extra);
			}
			extra = bounds.Top - rect.Top;
			if (extra > 0) {
				rect.Offset(0, extra);
			}

			form.Location = rect.Location;
			form.Size = rect.Size;
		}
	} // FormStateSaver
}
