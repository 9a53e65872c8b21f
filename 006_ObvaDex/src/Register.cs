/*
 * Manages product registration and trial state, and provides the dialog that changes them. Static
 * members load a RegisterLocalCache from a per-user registry key on first use and answer state
 * queries from it. Online validation updates that cache, saves it, shows result messages and
 * raises StateChanged. Each Register form subscribes OnStateChanged in its constructor to rebuild
 * its labels and buttons. Its OK handler picks a service mode and runs the same validation. A
 * separate first-run record (product version plus UTC date) is kept under a current-user registry
 * value, and AllowTrial can rewrite it. Help-menu helpers build shared MenuItem instances that
 * open redirect pages, run the online check or show the dialog.
 */
namespace ObvaDex
{
	using System;
	using System.IO;
	using System.Windows.Forms;

	using System.ComponentModel;
	/// <summary>
	/// Summary description for Register.
	/// </summary>
	public class Register : System.Windows.Forms.Form
	{
		/// <summary>
		/// Base of the registration exceptions; ShowError passes its Message to NotRegisteredError,
		/// which asks whether to open the dialog.
		/// </summary>
		public class NotRegisteredException : System.ApplicationException
		{
			public NotRegisteredException(string message)
				: base(message)
			{
			}
		}
		public class ExpiredException : NotRegisteredException
		{
			public ExpiredException(string message)
				: base(message)
			{
			}
		}
		/// <summary>
		/// Thrown by CheckRegisteredOrTrial when the state is still Expired after the dialog had
		/// its chance; its message comes from the "RegExpiredException" resource.
		/// </summary>
		public class TrialExpriredException : ExpiredException
		{
			public TrialExpriredException()
				: base(Resources.GetString("RegExpiredException"))
			{
			}
		}
		/// <summary>
		/// IsRegisteredOrTrial counts NotRegistered as a running trial, so only Expired blocks it.
		/// </summary>
		public enum StateValues
		{
			NotRegistered = 0,
			Registered = 1,
			Expired = 2,
		}

		#region Control properties
		/// <summary>
		/// Zero means trials never expire (CanTrialExpire is false). A nonzero value also
		/// back-dates the first-run date in AllowTrial and fills the {1} placeholder of
		/// NotRegisteredMessage.
		/// </summary>
		public static TimeSpan TrialExpireIn = TimeSpan.Zero;
		#endregion

		/// <summary>
		/// Null until the first state query; EnsureLoadState fills it once. The hidden-key paths in
		/// the dialog replace it with a new instance.
		/// </summary>
		static RegisterLocalCache _cache = null;
		/// <summary>
		/// The XML settings node from the last online validation; each validation overwrites it,
		/// with null if the service sent none.
		/// </summary>
		public static System.Xml.XmlNode AppSettings = null;
		public static string AppSettingsVersion = null;
		/// <summary>
		/// The same value is used for both loading and saving the cache, so it must be set before
		/// the first state query.
		/// </summary>
		public static string UserAppDataRegistryFormat = null;

		// for update the registration information at runtime
		public static EventHandler StateChanged;

		/// <summary>
		/// Shown in tKey in place of the real key when the registered dialog acts as an unregister
		/// prompt.
		/// </summary>
		private const string RegisteredKeyDisplay = "********";
		/// <summary>
		/// Format strings for the top label. NotRegisteredMessage gets {0} days left and {1} trial
		/// days; RegisteredMessage gets {0} local expiry and {1} days left. CheckDefaultMessage
		/// fills defaults only when trials can expire.
		/// </summary>
		public static string NotRegisteredMessage;
		public static string RegisteredMessage;
		public static string ExpiredMessage;

		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tMail;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.TextBox tKey;
		private System.Windows.Forms.Label lTop;
		private System.Windows.Forms.LinkLabel bWeb;
		private System.Windows.Forms.Label lVersion;
		private System.Windows.Forms.Label lBuy1;
		private System.Windows.Forms.Label lBuy2;
		private System.Windows.Forms.Button bOfflineKey;
		private System.Windows.Forms.Button bProxy;
		/// <summary>
		/// Set once the OK handler has run an online check; ShowRegisterDialog returns it so
		/// callers can skip a second check.
		/// </summary>
		bool OnlineValidated = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The handler is added after InitializeComponent because OnStateChanged writes to the
		/// controls created there.
		/// </summary>
		public Register()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// for update the registration information at runtime
			StateChanged += new EventHandler(OnStateChanged);
		}

		/// <summary>
		/// Raised with typeof(Register) as sender, since the state is static and has no owning
		/// instance.
		/// </summary>
		private static void FireStateChanged()
		{
			if (StateChanged != null)
				StateChanged(typeof(Register), new EventArgs());
		}
		/// <summary>
		/// Only the first call reads the registry; later calls reuse the cached object.
		/// </summary>
		private static void EnsureLoadState()
		{
			if (_cache != null)
				return;
			Microsoft.Win32.RegistryKey key = Application2.GetUserAppDataRegistry(UserAppDataRegistryFormat);
			_cache = RegisterLocalCache.Load(key);
		}
		/// <summary>
		/// Does nothing if the cache was never loaded, so no empty record is written.
		/// </summary>
		private static void SaveState()
		{
			if (_cache == null)
				return;
			Microsoft.Win32.RegistryKey key = Application2.GetUserAppDataRegistry(UserAppDataRegistryFormat);
			_cache.Save(key);
		}
		public static StateValues State
		{
			get
			{
				EnsureLoadState();
				return _cache.State;
			}
		}
		public static bool CanTrialExpire
		{
			get
			{
				return TrialExpireIn != TimeSpan.Zero;
			}
		}
		public static bool CanExpire
		{
			get
			{
				EnsureLoadState();
				return _cache.CanExpire;
			}
		}
		public static int DaysLeft
		{
			get
			{
				EnsureLoadState();
				return _cache.DaysLeft;
			}
		}
		internal static string MailAddress
		{
			get
			{
				EnsureLoadState();
				return _cache.MailAddress;
			}
		}

		static Version _FirstRunVersion = null;
		static DateTime _FirstRunDate;

		/// <summary>
		/// Restricts deserialization of the first-run record to Version and DateTime; any other
		/// type name raises SerializationException, so Deserialize fails instead of creating that
		/// type.
		/// </summary>
		private sealed class FirstRunBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(Version).FullName)
					return typeof(Version);
				if (typeName == typeof(DateTime).FullName)
					return typeof(DateTime);
				throw new System.Runtime.Serialization.SerializationException(typeName);
			}
		}

		/// <summary>
		/// Reads the first-run record, or writes it when it is missing or fForceWrite is set. The
		/// value name comes from ProductName sent through UTF-7 bytes read back as ASCII, with each
		/// character moved up one code point and 'z'/'Z' wrapping to 'a'/'A'; for example "Dex"
		/// becomes "Efy".
		/// </summary>
		private static void PersistFirstRunDate(bool fForceWrite)
		{
			// use weak encryption for the application name with a rot1 cipher
			string app = Application2.ProductName;
			string x = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF7.GetBytes(app));
			string name = "";
			foreach (char c in x)
			{
				if (c == 'z')
					name += 'a';
				else if (c == 'Z')
					name += 'A';
				else
					name += (char)(c + 1);
			}

			// persist the first run date
			Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\GSFR");
			object obj = reg.GetValue(name);

			// When writing, fresh values (current version, now) are taken only if none are loaded,
			// so a forced write from AllowTrial keeps the values it just set.
			if (fForceWrite || obj == null)
			{
				// it doesn't exist so store it.
				if (_FirstRunVersion == null)
				{
					_FirstRunVersion = Application2.ProductVersion;
					_FirstRunDate = DateTime.UtcNow;
				}
				MemoryStream stream = new MemoryStream();
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				// Version is written first and the date second; the read path below must
				// deserialize in the same order.
				f.Serialize(stream, _FirstRunVersion);
				f.Serialize(stream, _FirstRunDate);
				reg.SetValue(name, stream.GetBuffer());
				stream.Close();
			}
			else
			{
				if (obj is string)
				{
					_FirstRunDate = DateTime.FromFileTime(long.Parse((string)obj));
					_FirstRunVersion = new Version(0, 0, 0, 0);
				}
				else
				{
					// it exists so retrieve it.
					MemoryStream stream = new MemoryStream((byte[])obj);
					System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					f.Binder = new FirstRunBinder();
					_FirstRunVersion = (Version)f.Deserialize(stream);
					_FirstRunDate = (DateTime)f.Deserialize(stream);
					stream.Close();
				}
			}
			reg.Close();
		}
		/// <summary>
		/// Update any expired trial spans if the version is newer than the last one we remember.
		/// </summary>
		/// <param name="ver">The version that we have before expiring trials</param>
		/// <param name="span"></param>
		public static void AllowTrial(Version ver, TimeSpan span)
		{
			// The cache must be loaded before SpanLeft is read below.
			EnsureLoadState();

			if (_FirstRunVersion == null)
			{
				PersistFirstRunDate(false);
			}

			// if they are registered then return
			if (IsRegistered())
				return;
			// Extends the trial only when less than span remains and the stored first-run version
			// is older than ver. The first-run date becomes now + span − TrialExpireIn, so a
			// TrialExpireIn-long trial counted from it ends span from now. With TrialExpireIn 30
			// days and span 7 days, the date becomes 23 days ago.
			if (_cache.SpanLeft < span && _FirstRunVersion < ver)
			{
				_FirstRunVersion = Application2.ProductVersion;
				DateTime d = DateTime.UtcNow;
				d = d.Add(span);
				_FirstRunDate = d.Subtract(TrialExpireIn);
				PersistFirstRunDate(true);
			}
		}
		/// <summary>
		/// Passes the running version, so the extension applies only when the stored first-run
		/// version is older than the running one.
		/// </summary>
		public static void AllowTrial(TimeSpan span)
		{
			AllowTrial(Application2.ProductVersion, span);
		}
		/// <summary>
		/// Loads the record, or creates it with the current time, on first access.
		/// </summary>
		public static DateTime FirstRunDate
		{
			get
			{
				if (_FirstRunVersion == null)
				{
					PersistFirstRunDate(false);
				}
				return _FirstRunDate;
			}
		}
		/// <summary>
		/// Uses Mode.None outside the dialog, so failures show the "Config" message variants and a
		/// new expiry goes through NotRegisteredError.
		/// </summary>
		public static bool ValidateOnline(IWin32Window owner)
		{
			Solveto.RegSvc.OrderState state = ValidateOnline(owner, Solveto.RegSvc.Mode.None, false);
			// Returns false when the service reports Busy or could not be reached (Undef).
			return state.State != Solveto.RegSvc.StateValues.Busy && state.State != Solveto.RegSvc.StateValues.Undef;
		}
		/// <summary>
		/// The state is captured before the service call so the switch can react only to changes.
		/// The finally block saves the cache and ends the busy indicator even when the call throws.
		/// </summary>
		private static Solveto.RegSvc.OrderState ValidateOnline(IWin32Window owner, Solveto.RegSvc.Mode mode, bool IsFromRegDlg)
		{
			BusyState.Begin(Resources.GetString(IsFromRegDlg ? "RegChecking" : "RegCheckingConfig"));
			StateValues state;
			Solveto.RegSvc.OrderState rs;
			try
			{
				EnsureLoadState();
				state = State;
				rs = _cache.ValidateOnline(owner, mode, Application2.ProductName);
			}
			finally
			{
				SaveState();
				BusyState.End();
			}
			switch (rs.State)
			{
				case Solveto.RegSvc.StateValues.Undef:
				case Solveto.RegSvc.StateValues.Busy:
					// Busy and Undef share the failure message, with a generic busy text when the
					// service gave no detail.
					if (rs.StateDetail == null || rs.StateDetail.Length == 0)
						rs.StateDetail = Resources.GetString("RegBusy");
					ShowMessage(owner, rs, Resources.GetString(IsFromRegDlg ? "RegFailed" : "RegFailedConfig"), null);
					break;
				case Solveto.RegSvc.StateValues.Registered:
					// Reports success only on a change into Registered and only inside the dialog;
					// Demo mode is the unregister request, so it gets the "RegDeleteMac" text.
					if (state != StateValues.Registered && IsFromRegDlg)
						ShowMessage(owner, rs, Resources.GetString(mode != Solveto.RegSvc.Mode.Demo ? "RegOk" : "RegDeleteMac"), null);
					break;
				case Solveto.RegSvc.StateValues.Expired:
					// Reports only a transition into Expired, so repeated checks of an already
					// expired copy stay silent.
					if (state != StateValues.Expired)
					{
						if (IsFromRegDlg)
							ShowMessage(owner, rs, Resources.GetString("RegExpired"), null);
						else
							NotRegisteredError(Resources.GetString("RegExpired"));
					}
					break;
				case Solveto.RegSvc.StateValues.NoMatch:
					// A NoMatch outside Demo clears the stored id, so the next OK click takes
					// Register mode. It is saved again here because the earlier SaveState ran
					// before this change.
					if (mode != Solveto.RegSvc.Mode.Demo && _cache.id != 0)
					{
						_cache.id = 0;
						SaveState();
					}
					if (IsFromRegDlg)
						ShowMessage(owner, rs, Resources.GetString(mode != Solveto.RegSvc.Mode.Demo ? "RegNoMatch" : "RegNoMatchMac"), Resources.GetString("RegConfirm"));
					break;
			}
			AppSettings = rs.appSettings;
			// A node that requires a newer application version exits the program inside this call.
			if (AppSettings != null)
				CheckAppSettingsVersion(owner);
			FireStateChanged();
			return rs;
		}
		private static bool CheckAppSettingsVersion(IWin32Window owner)
		{
			if (AppSettings == null)
				return true;
			if (AppSettings.Attributes == null)
				return true;
			System.Xml.XmlAttribute a = AppSettings.Attributes["version"];
			if (a != null)
			{
				Register.AppSettingsVersion = a.Value;
			}
			a = AppSettings.Attributes["appversionmin"];
			if (a == null)
				return true;
			Version appver = Application2.ProductVersion;
			Version minver = new Version(a.Value);
			if (appver >= minver)
				return true;
			MessageBox.Show(owner, Resources.GetString("RegNewVerRequired"), Application2.Title);
			OnHelpMenuSoftwareUpdate(null, null);
			Application.Exit();
			// DoEvents lets the queued exit and the browser launch be processed before returning
			// false.
			Application.DoEvents();
			return false;
		}
		/// <summary>
		/// Detail text from the service takes precedence over msg2; msg2 is appended only when the
		/// service sent none.
		/// </summary>
		private static DialogResult ShowMessage(IWin32Window owner, Solveto.RegSvc.OrderState state, string msg, string msg2)
		{
			if (state.StateDetail != null && state.StateDetail.Length > 0)
				msg += "\n\n" + state.StateDetail;
			else if (msg2 != null)
				msg += "\n\n" + msg2;
			return MessageBox.Show(owner, msg, Application2.Title);
		}

		public static bool IsNotRegistered()
		{
			return State == StateValues.NotRegistered;
		}
		public static bool IsRegistered()
		{
			return State == StateValues.Registered;
		}
		public static bool IsRegisteredOrTrial()
		{
			return State != StateValues.Expired;
		}
		/// <summary>
		/// The dialog is shown only when not registered; the result is read again afterwards, so
		/// registering inside the dialog yields true.
		/// </summary>
		public static bool IsRegistered(IWin32Window owner)
		{
			if (State == StateValues.Registered)
				return true;
			ShowRegisterDialog(owner);
			return IsRegistered();
		}
		/// <summary>
		/// Registered returns at once; any other state shows the dialog, and afterwards only
		/// Expired yields false.
		/// </summary>
		public static bool IsRegisteredOrTrial(IWin32Window owner)
		{
			if (State == StateValues.Registered)
				return true;
			ShowRegisterDialog(owner);
			return IsRegisteredOrTrial();
		}
		public static bool IsExpired()
		{
			return State == StateValues.Expired;
		}
		public static bool IsNotRegistered(IWin32Window owner)
		{
			if (!IsNotRegistered())
				return false;
			ShowRegisterDialog(owner);
			return IsNotRegistered();
		}
		/// <summary>
		/// Returns false at once if not expired; otherwise the dialog is shown and the state is
		/// checked again.
		/// </summary>
		public static bool IsExpired(IWin32Window owner)
		{
			if (State != StateValues.Expired)
				return false;
			ShowRegisterDialog(owner);
			return State == StateValues.Expired;
		}
		/// <summary>
		/// Appends the "RegAskShow" question; Yes opens the dialog without an owner. The return
		/// value is whether the copy is registered afterwards.
		/// </summary>
		public static bool NotRegisteredError(IWin32Window owner, string msg)
		{
			msg += Resources.GetString("RegAskShow");
			if (MessageBox.Show(owner, msg, Application2.Title, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
				ShowRegisterDialog(null);
			return State == StateValues.Registered;
		}
		public static bool NotRegisteredError(string msg)
		{
			return NotRegisteredError(null, msg);
		}
		/// <summary>
		/// Registered without forceValidateOnline returns true at once. Otherwise the online check
		/// runs, and a Busy or unreachable result returns false. If the copy is still not
		/// registered, the dialog is shown; if the dialog did no online check, one runs then. The
		/// final state chooses the result through ifNotRegistered and ifExpired.
		/// </summary>
		static public bool CheckFeature(IWin32Window owner, bool forceValidateOnline, bool ifNotRegistered, bool ifExpired)
		{
			if (IsRegistered())
			{
				if (!forceValidateOnline)
					return true;
				if (!ValidateOnline(owner))
					return false;
				// Cleared so that a copy that was registered before the check is not validated a
				// second time after the dialog.
				forceValidateOnline = false;
				if (IsRegistered())
					return true;
			}
			bool bChanged = ShowRegisterDialog(owner);
			if (!bChanged)
			{
				if (forceValidateOnline)
				{
					// Lets pending window messages run after the dialog closes, before the busy
					// indicator starts.
					Application.DoEvents();
					if (!ValidateOnline(owner))
						return false;
				}
			}
			switch (State)
			{
				case StateValues.NotRegistered:
					return ifNotRegistered;
				case StateValues.Expired:
					return ifExpired;
				case StateValues.Registered:
					return true;
				default:
					return false;
			}
		}
		static public bool ShowError(IWin32Window owner, NotRegisteredException err)
		{
			return NotRegisteredError(owner, err.Message);
		}
		/// <summary>
		/// With a null owner no dialog is shown, so a non-registered copy only passes the trial
		/// check.
		/// </summary>
		static public void CheckRegisteredOrTrial(IWin32Window owner)
		{
			if (State == StateValues.Registered)
				return;
			if (owner != null)
			{
				ShowRegisterDialog(owner);
			}
			if (!IsRegisteredOrTrial())
				throw new TrialExpriredException();
		}
		static public void CheckRegisteredOrTrial()
		{
			CheckRegisteredOrTrial(null);
		}
		/// <summary>
		/// Modal; returns whether an online check ran from the OK button, not whether the state
		/// changed.
		/// </summary>
		static public bool ShowRegisterDialog(IWin32Window owner)
		{
			Register r = new Register();
			r.ShowDialog(owner);
			return r.OnlineValidated;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Register));
            this.lTop = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lBuy1 = new System.Windows.Forms.Label();
            this.lBuy2 = new System.Windows.Forms.Label();
            this.tMail = new System.Windows.Forms.TextBox();
            this.tKey = new System.Windows.Forms.TextBox();
            this.bOK = new System.Windows.Forms.Button();
            this.bWeb = new System.Windows.Forms.LinkLabel();
            this.lVersion = new System.Windows.Forms.Label();
            this.bOfflineKey = new System.Windows.Forms.Button();
            this.bProxy = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lTop
            // 
            resources.ApplyResources(this.lTop, "lTop");
            this.lTop.Name = "lTop";
            // 
            // bCancel
            // 
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Name = "bCancel";
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // lBuy1
            // 
            resources.ApplyResources(this.lBuy1, "lBuy1");
            this.lBuy1.Name = "lBuy1";
            // 
            // lBuy2
            // 
            resources.ApplyResources(this.lBuy2, "lBuy2");
            this.lBuy2.Name = "lBuy2";
            // 
            // tMail
            // 
            resources.ApplyResources(this.tMail, "tMail");
            this.tMail.Name = "tMail";
            this.tMail.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // tKey
            // 
            resources.ApplyResources(this.tKey, "tKey");
            this.tKey.Name = "tKey";
            this.tKey.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // bOK
            // 
            resources.ApplyResources(this.bOK, "bOK");
            this.bOK.Name = "bOK";
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // bWeb
            // 
            resources.ApplyResources(this.bWeb, "bWeb");
            this.bWeb.Name = "bWeb";
            this.bWeb.TabStop = true;
            this.bWeb.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.GoToWeb);
            // 
            // lVersion
            // 
            resources.ApplyResources(this.lVersion, "lVersion");
            this.lVersion.Name = "lVersion";
            this.lVersion.Click += new System.EventHandler(this.OnShowVersions);
            // 
            // bOfflineKey
            // 
            resources.ApplyResources(this.bOfflineKey, "bOfflineKey");
            this.bOfflineKey.Name = "bOfflineKey";
            this.bOfflineKey.Click += new System.EventHandler(this.OnOfflineKey);
            // 
            // bProxy
            // 
            resources.ApplyResources(this.bProxy, "bProxy");
            this.bProxy.Name = "bProxy";
            this.bProxy.Click += new System.EventHandler(this.OnProxy);
            // 
            // Register
            // 
            this.AcceptButton = this.bOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.bCancel;
            this.Controls.Add(this.bProxy);
            this.Controls.Add(this.bOfflineKey);
            this.Controls.Add(this.lVersion);
            this.Controls.Add(this.bWeb);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.tKey);
            this.Controls.Add(this.tMail);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lBuy2);
            this.Controls.Add(this.lBuy1);
            this.Controls.Add(this.lTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Register";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);

		}
		#endregion
		private void OnLoad(object sender, System.EventArgs e)
		{
			OnStateChanged(typeof(Register), new EventArgs());
			// The offline-key button is visible only when OfflineKey allows it.
			this.bOfflineKey.Visible = OfflineKey.AllowOfflineKey;
		}
		/// <summary>
		/// Fills the default trial messages only when trials can expire and the host set none.
		/// </summary>
		private void CheckDefaultMessage()
		{
			if (CanTrialExpire)
			{
				if (NotRegisteredMessage == null)
					NotRegisteredMessage = Resources.GetString("RegMsgTrial");
				if (ExpiredMessage == null)
					ExpiredMessage = Resources.GetString("RegMsgExpired");
			}
		}
		private void OnStateChanged(object sender, System.EventArgs e)
		{
			Version v = Application2.ProductVersion;
			lVersion.Text = string.Format("{0} Version {1}", Application2.Title, v.ToString(v.Build != 0 ? 3 : 2));

			CheckDefaultMessage();

			switch (State)
			{
				case StateValues.NotRegistered:
					lTop.Text = string.Format(NotRegisteredMessage, _cache.DaysLeft, TrialExpireIn.Days);
					tMail.Enabled = true;
					SetButtonLabel("RegButtonRegist", "RegButtonTrial");
					break;
				case StateValues.Registered:
					tMail.Enabled = false;
					// Without a RegisteredMessage, the dialog becomes an unregister prompt: buy
					// links are hidden, the key is masked and locked, and OK reads unregister.
					// With one, it shows the expiry and offers an update with a new key.
					if (RegisteredMessage == null)
					{
						lTop.Text = Resources.GetString("RegMsgRegistered");
						lBuy1.Visible = bWeb.Visible = lBuy2.Visible = false;
						tKey.Text = RegisteredKeyDisplay;
						tKey.Enabled = false;
						SetButtonLabel("RegButtonUnregist", "RegButtonCancel");
					}
					else
					{
						lTop.Text = string.Format(RegisteredMessage, _cache.Expire.ToLocalTime(), _cache.DaysLeft);
						SetButtonLabel("RegButtonUpdate", "RegButtonDoNotUpdate");
					}
					break;
				case StateValues.Expired:
					lTop.Text = ExpiredMessage;
					// The mail field is editable only when there is no stored id or no stored mail
					// address.
					tMail.Enabled = _cache.id == 0 || _cache.MailAddress.Length == 0;
					SetButtonLabel("RegButtonRegist", "RegButtonCancel");
					break;
			}
			tMail.Text = _cache.MailAddress;
			// Recomputes the OK button's enabled state for the text just loaded.
			OnTextChanged(null, null);
		}
		private void SetButtonLabel(string ok, string cancel)
		{
			bOK.Text = Resources.GetString(ok);
			bCancel.Text = Resources.GetString(cancel);
		}
		/// <summary>
		/// Upper-cases the key and restores the selection. Setting Text raises this handler again,
		/// but the second pass finds the text already upper case and stops.
		/// </summary>
		private void OnTextChanged(object sender, System.EventArgs e)
		{
			string key = tKey.Text;
			string ukey = key.ToUpper();
			if (key != ukey)
			{
				int start = tKey.SelectionStart;
				int length = tKey.SelectionLength;
				tKey.Text = ukey;
				tKey.SelectionStart = start;
				tKey.SelectionLength = length;
			}
			// In the registered prompt, tKey holds the mask, so OK depends only on the mail field.
			bOK.Enabled = (tMail.Text.Length > 0 && tKey.Text.Length > 0);
		}
		/// <summary>
		/// Chooses the mode. Register is used when there is no id; the registered prompt uses Demo
		/// (unregister), except when the hidden key resets the cache or an offline key is shown a
		/// notice instead. Update is used otherwise. The button is disabled during the check and
		/// restored in finally.
		/// </summary>
		private void bOK_Click(object sender, System.EventArgs e)
		{
			Button b = (Button)sender;
			string bt = b.Text;
			b.Text = Resources.GetString("RegButtonChecking");
			b.Enabled = false;
			try
			{
				_cache.MailAddress = tMail.Text.Trim();

				string key = tKey.Text.Trim();
				Solveto.RegSvc.Mode mode;
				if (_cache.id == 0)
				{
					mode = Solveto.RegSvc.Mode.Register;
					_cache.ProductKey = key;
				}
				else if (RegisteredMessage == null)
				{
					if (Application2.IsHiddenKeyPressed)
					{
						// Replaces the cache in memory only; nothing is saved here.
						_cache = new RegisterLocalCache();
						FireStateChanged();
						this.DialogResult = DialogResult.OK;
						return;
					}
					if (_cache.IsOfflineKey)
					{
						MessageBox.Show(this, Resources.GetString("RegUnregistOffline"), Application2.Title);
						this.DialogResult = DialogResult.OK;
						return;
					}
					mode = Solveto.RegSvc.Mode.Demo;
				}
				else
				{
					mode = Solveto.RegSvc.Mode.Update;
					_cache.ProductKey = key;
				}

				ValidateOnline(this.FindForm(), mode, true);
				OnlineValidated = true;
				// Closes the dialog only when the result matches the request (unregistered after
				// Demo, registered otherwise); else it stays open for corrections.
				if ((mode == Solveto.RegSvc.Mode.Demo && State == StateValues.NotRegistered) ||
					(mode != Solveto.RegSvc.Mode.Demo && State == StateValues.Registered)
					)
				{
					this.DialogResult = DialogResult.OK;
				}
			}
			finally
			{
				b.Text = bt;
				b.Enabled = true;
			}
		}

		private void bCancel_Click(object sender, System.EventArgs e)
		{
			// Cancel closes through its DialogResult; holding the hidden key also resets the
			// in-memory cache.
			if (Application2.IsHiddenKeyPressed)
			{
				_cache = new RegisterLocalCache();
				FireStateChanged();
			}
		}

		private void GoToWeb(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Opens "Buy" when trials can expire or the copy is unregistered, otherwise "Renew",
			// passing the running version.
			GoToRedir(CanTrialExpire || IsNotRegistered() ? "Buy" : "Renew", "appver=" + Application2.ProductVersion.ToString());
		}
		public static Uri GetRedirUri(bool fApp, string key, string query)
		{
			// With fApp false the product name is passed as null.
			return Solveto.Web.Services.Corp.Redir.GetRedirUri(fApp ? Application2.ProductName : null, key, query);
		}
		public static void GoToWeb(string url)
		{
			Solveto.Web.Services.Corp.Redir.GoToWeb(url);
		}
		static void GoToRedir(bool fApp, string key, string query)
		{
			GoToWeb(GetRedirUri(fApp, key, query).AbsoluteUri);
		}
		public static void GoToRedir(string key, string query)
		{
			GoToRedir(true, key, query);
		}
		public static void GoToRedir(string key)
		{
			GoToRedir(true, key, "");
		}
		public static void GoToRedir()
		{
			GoToRedir(true, null, "");
		}

		/// <summary>
		/// Menu senders resolve through their main menu, controls through FindForm, and anything
		/// else gives null. A null sender throws on GetType.
		/// </summary>
		private static Form GetForm(object sender)
		{
			Type t = sender.GetType();
			if (typeof(Menu).IsAssignableFrom(t))
				return ((Menu)sender).GetMainMenu().GetForm();
			if (typeof(Control).IsAssignableFrom(t))
				return ((Control)sender).FindForm();
			return null;
		}

		static public void OnHelpMenuHelp(object sender, EventArgs e)
		{
			GoToRedir("Help");
		}
		static public void OnHelpMenuProductWeb(object sender, EventArgs e)
		{
			GoToRedir();
		}
		static public void OnHelpMenuSoftwareUpdate(object sender, EventArgs e)
		{
			GoToRedir("Update", "appver=" + Application2.ProductVersion.ToString());
		}

		static public void OnValidateOnline(object sender, EventArgs e)
		{
			ValidateOnline(GetForm(sender));
		}

		static public void OnHelpMenuSupport(object sender, EventArgs e)
		{
			GoToRedir("Support");
		}
		static public void OnHelpMenuRegister(object sender, EventArgs e)
		{
			ShowRegisterDialog(GetForm(sender));
		}
		
		static public MenuItem MenuItemHelpHelp = null;
		static public MenuItem MenuItemHelpProductWeb = null;
		static public MenuItem MenuItemHelpSoftwareUpdate = null;
		static public MenuItem MenuItemHelpValidateOnline = null;
		static public MenuItem MenuItemHelpSupport = null;
		static public MenuItem MenuItemHelpRegister = null;

		static public Menu MenuHelp = null;

		/// <summary>
		/// Creates the shared items once; AddHelpMenuItems checks MenuItemHelpHelp to decide
		/// whether they already exist.
		/// </summary>
		static private void CreateHelpMenuItems()
		{
			MenuItemHelpHelp = new MenuItem(Resources.GetString("MenuHelpHelp"), new EventHandler(OnHelpMenuHelp), Shortcut.F1);
			MenuItemHelpProductWeb = new MenuItem(Resources.GetString("MenuHelpWeb"), new EventHandler(OnHelpMenuProductWeb));
			MenuItemHelpSoftwareUpdate = new MenuItem(Resources.GetString("MenuHelpUpdate"), new EventHandler(OnHelpMenuSoftwareUpdate));
			MenuItemHelpValidateOnline = new MenuItem(Resources.GetString("MenuHelpUpdateConfig"), new EventHandler(OnValidateOnline));
			MenuItemHelpSupport = new MenuItem(Resources.GetString("MenuHelpOnlineSupport"), new EventHandler(OnHelpMenuSupport));
			MenuItemHelpRegister = new MenuItem(Resources.GetString("MenuHelpRegist"), new EventHandler(OnHelpMenuRegister));
		}

		/// <summary>
		/// A MainMenu gets a new Help submenu that receives the items; other menus receive them
		/// directly. MenuHelp records the target, and the returned menu is that target.
		/// </summary>
		static public Menu AddHelpMenuItems(Menu menu, bool fIncludeValidateOnline)
		{
			bool fIsMain = menu.GetType() == typeof(MainMenu);
			if (fIsMain)
			{
				MenuItem m = new MenuItem(Resources.GetString("MenuHelp"));
				menu.MenuItems.Add(m);
				menu = m;
			}

			MenuHelp = menu;
			if (MenuItemHelpHelp == null)
			{
				CreateHelpMenuItems();
			}

			Menu.MenuItemCollection mi = menu.MenuItems;
			mi.AddRange(new MenuItem[] {
										MenuItemHelpHelp,
										new MenuItem("-"),
										MenuItemHelpProductWeb,
										MenuItemHelpSoftwareUpdate});
			// The online-check item sits between the update and support entries only when
			// requested.
			if (fIncludeValidateOnline)
				mi.Add(MenuItemHelpValidateOnline);
			mi.AddRange(new MenuItem[] {
									   MenuItemHelpSupport,
									   new MenuItem("-"),
									   MenuItemHelpRegister});
			return menu;
		}

		#region Offline Key
		private void OnOfflineKey(object sender, System.EventArgs e)
		{
			using (OfflineKey dlg = new OfflineKey())
			{
				dlg.ShowDialog(this);
			}
		}
		#endregion

		#region Show assemly versions
		/// <summary>
		/// Lists every version entry except "Product", shows the list in the top label and copies
		/// it to the clipboard.
		/// </summary>
		private void OnShowVersions(object sender, System.EventArgs e)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			foreach (System.Collections.DictionaryEntry d in AppMessage.Versions)
			{
				string key = (string)d.Key;
				if (key == "Product")
					continue;
				AppendVersion(text, key, d.Value);
			}
			string data = text.ToString();
			lTop.Text = data;
			Clipboard.SetDataObject(data);
		}
		private void AppendVersion(System.Text.StringBuilder text, string name, object version)
		{
			// Null or empty versions are skipped, so entries with no value add no line.
			if (version == null)
				return;
			string v = version.ToString();
			if (v.Length == 0)
				return;
			text.Append(name);
			text.Append(": ");
			text.Append(version.ToString());
			text.Append(Environment.NewLine);
		}
		#endregion

		#region DefaultProxy
		private void OnProxy(object sender, System.EventArgs e)
		{
			// Opens the shared proxy settings dialog; the proxy it sets applies to later online
			// checks only if the service client uses that default proxy.
			Solveto.Net.DefaultProxy.ShowCustomizeDialog(this);
		}
		#endregion
	}
}
