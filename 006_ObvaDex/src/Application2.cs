namespace ObvaDex {
	using System;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.Win32;

	/// <summary>
	/// The program's frame: message loop with the error report, names and versions of the
	/// product, its settings keys and error boxes.
	/// </summary>
	public static class Application2 {
		static string _UserAppDataRegistryFormat = null;

		static Assembly EntryAssembly {
			get { return Assembly.GetEntryAssembly() ?? typeof(Application2).Assembly; }
		}

		/// <summary>
		/// Runs the message loop of form; an exception nobody caught opens the error report.
		/// </summary>
		public static void Run(Form form) {
			ThreadExceptionEventHandler handler = delegate(object sender, ThreadExceptionEventArgs e) {
				AppMessage.TrySend(form, e.Exception);
			};
			Application.ThreadException += handler;
			try {
				Application.Run(form);
			} finally {
				Application.ThreadException -= handler;
			}
		}

		public static string Title {
			get { return ProductName; }
		}
		public static string ProductName {
			get { return Application.ProductName; }
		}
		public static Version ProductVersion {
			get { return EntryAssembly.GetName().Version; }
		}
		public static Version ObvaDexVersion {
			get { return typeof(Application2).Assembly.GetName().Version; }
		}
		public static object Configuration {
			get {
				AssemblyConfigurationAttribute attr = (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(EntryAssembly, typeof(AssemblyConfigurationAttribute));
				return attr == null ? null : attr.Configuration;
			}
		}

		/// <summary>
		/// Suffix of the settings key, formatted with the version's Major, Minor, Build and
		/// Revision (e.g. @"\{0}.{1}.{2}"); null keeps the settings in the product's key.
		/// </summary>
		public static string UserAppDataRegistryFormat {
			get { return _UserAppDataRegistryFormat; }
			set { _UserAppDataRegistryFormat = value; }
		}
		public static RegistryKey UserAppDataRegistry {
			get { return GetUserAppDataRegistry(_UserAppDataRegistryFormat); }
		}
		/// <summary>
		/// HKCU\Software\Company\Product, followed by format (when not null) filled with the
		/// version parts; created when missing, writable.
		/// </summary>
		public static RegistryKey GetUserAppDataRegistry(string format) {
			string company = Application.CompanyName;
			string path = @"Software\" + (string.IsNullOrEmpty(company) ? "" : company + @"\") + ProductName;
			if (format != null) {
				Version v = ProductVersion;
				path += string.Format(format, v.Major, v.Minor, v.Build, v.Revision);
			}
			return Registry.CurrentUser.CreateSubKey(path);
		}

		public static DialogResult ShowError(IWin32Window owner, string msg, Exception e) {
			return ShowError(owner, msg, e, MessageBoxButtons.OK);
		}
		/// <summary>
		/// Error box with msg and, when it says more, the exception's message; with the hidden
		/// key held the error XML is copied.
		/// </summary>
		public static DialogResult ShowError(IWin32Window owner, string msg, Exception e, MessageBoxButtons buttons) {
			AppMessage.CopyErrorString(e);
			if (e != null && e.Message != msg) {
				msg += "\n\n" + e.Message;
			}
			return MessageBox.Show(owner, msg, Title, buttons, MessageBoxIcon.Error);
		}

		/// <summary>
		/// The hidden maintenance key: Space held down.
		/// </summary>
		public static bool IsHiddenKeyPressed {
			get { return (global::Module.GetAsyncKeyState((int)Keys.Space) & 0x8000) != 0; }
		}
	}
}
