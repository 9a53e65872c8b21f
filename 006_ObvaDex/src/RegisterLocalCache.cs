/*
 * Holds the app's licence state in a registry value and works out whether it counts as registered,
 * trial or expired. Load reads the scrambled byte blob and fills the fields. Save writes the
 * fields back in the same order. ValidateOnline accepts an offline key or asks the registration
 * service, then copies the answer into the fields through ConvertFrom, so the caller can Save the
 * result afterwards.
 */
namespace ObvaDex {
	using System;

	using Microsoft.Win32;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Windows.Forms;
	using NorneRio.Internet;
	using Solveto.RegSvc;
	using System.Globalization;
	using Solveto.Web.Services.Corp;

	[Serializable] internal class RegisterLocalCache {
		//	以前のバージョンが存在する。
		const string RegKeyName1 = "Reg";
		/// <summary>
		/// Only this value is read; the RegKeyName1 value is merely checked for presence and
		/// deleted on save.
		/// </summary>
		const string RegKeyName = "Reg2";
		public System.Version LibVersion;
		public string AppName;
		public System.Version AppVersion;
		public string MailAddress = "";
		public string ProductKey = "";
		public DateTime Expire = DateTime.MinValue;
		public TimeSpan TimeOffset = TimeSpan.Zero;
		/// <summary>
		/// Zero means unregistered, so State and SpanLeft use the trial period instead of Expire.
		/// </summary>
		public int id = 0;

		/// <summary>
		/// Limits deserialization to the five types Save writes; any other type name in the stream
		/// throws.
		/// </summary>
		sealed class CacheBinder : SerializationBinder {
			static readonly Type[] AllowedTypes = { typeof(Version), typeof(string), typeof(DateTime), typeof(TimeSpan), typeof(int) };
			public override Type BindToType(string assemblyName, string typeName) {
				foreach (Type t in AllowedTypes) {
					if (t.FullName == typeName) {
						return t;
					}
				}
				throw new SerializationException(typeName);
			}
		}

		/// <summary>
		/// Always returns an object: on a missing, unreadable or old-format value it keeps the
		/// defaults (id 0) and only shows a message asking to register again.
		/// </summary>
		public static RegisterLocalCache Load(RegistryKey key) {
			RegisterLocalCache rlc = new RegisterLocalCache();
			byte[] rgbBytes = (byte[])key.GetValue(RegKeyName);
			if (rgbBytes != null) {
				try {
					rlc.Load(rgbBytes);
				} catch (Exception) {
					AskForReRegsiter("RegReadFailed");
				}
			} else if (key.GetValue(RegKeyName1) != null) {
				AskForReRegsiter("RegConvFailed");
			}
			return rlc;
		}
		/// <summary>
		/// Unscrambles in place, then reads eight items in exactly the order Save wrote them; a
		/// missing or mistyped item throws to the caller.
		/// </summary>
		private void Load(byte[] rgb) {
			Scrambler.ReversibleScramble(rgb);
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new CacheBinder();
			MemoryStream ms = new MemoryStream(rgb);
			LibVersion = (System.Version)bf.Deserialize(ms);
			AppName = (string)bf.Deserialize(ms);
			AppVersion = (Version)bf.Deserialize(ms);
			MailAddress = (string)bf.Deserialize(ms);
			ProductKey = (string)bf.Deserialize(ms);
			Expire = (DateTime)bf.Deserialize(ms);
			TimeOffset = (TimeSpan)bf.Deserialize(ms);
			id = (int)bf.Deserialize(ms);
		}
		public void Save(RegistryKey key) {
			BinaryFormatter bf = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			// The first three items come from the running application, not from the fields, so
			// they are refreshed on every save.
			bf.Serialize(ms, Application2.ObvaDexVersion);
			bf.Serialize(ms, Application2.ProductName);
			bf.Serialize(ms, Application2.ProductVersion);
			bf.Serialize(ms, MailAddress);
			bf.Serialize(ms, ProductKey);
			bf.Serialize(ms, Expire);
			bf.Serialize(ms, TimeOffset);
			bf.Serialize(ms, id);
			
			byte[] rgb = ms.GetBuffer();
			Scrambler.ReversibleScramble(rgb);
			
			key.SetValue(RegKeyName, rgb);
			if (key.GetValue(RegKeyName1) != null) {
				key.DeleteValue(RegKeyName1);
			}
		}

		private static void AskForReRegsiter(string name) {
			string s = Resources.GetString(name);
			MessageBox.Show(s + Resources.GetString("RegReRegist"),
				Application2.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		/// <summary>
		/// With id 0 the trial runs TrialExpireIn from FirstRunDate when trials can expire; a
		/// registration stays Registered until DaysLeft reaches 0, or forever if CanExpire is
		/// false.
		/// </summary>
		public Register.StateValues State {
			get {
				if (id == 0) {
					if (Register.CanTrialExpire) {
						if (DateTime.UtcNow > Register.FirstRunDate.Add(Register.TrialExpireIn)) {
							return Register.StateValues.Expired;
						}
					}
					return Register.StateValues.NotRegistered;
				} else {
					if (!CanExpire || DaysLeft > 0) {
						return Register.StateValues.Registered;
					}
					return Register.StateValues.Expired;
				}
			}
		}
		/// <summary>
		/// Local UTC shifted by the difference from the server time recorded at the last
		/// validation.
		/// </summary>
		DateTime Now {
			get {
				return DateTime.UtcNow.Add(TimeOffset);
			}
		}
		/// <summary>
		/// An Expire year of 9000 or later never expires, as with the date offline keys set.
		/// </summary>
		public bool CanExpire {
			get {
				return Expire.Year < 9000;
			}
		}
		internal TimeSpan SpanLeft {
			get {
				TimeSpan sp;
				if (id == 0) {
					if (!Register.CanTrialExpire) {
						return TimeSpan.Zero;
					}
					sp = Register.TrialExpireIn;
					sp = sp.Subtract(DateTime.UtcNow.Subtract(Register.FirstRunDate));
				} else {
					sp = Expire.Subtract(Now);
				}
				return sp;
			}
		}
		/// <summary>
		/// Rounds a partial day up: 2 days 3 hours left gives 3, and zero or less gives 0.
		/// </summary>
		public int DaysLeft {
			get {
				TimeSpan sp = SpanLeft;
				if (sp <= TimeSpan.Zero) {
					return 0;
				}
				return sp.Days + 1;
			}
		}
		private void ConvertFrom(Mode mode, OrderState state) {
			Expire = state.Expire;
			TimeOffset = state.Now.Subtract(DateTime.UtcNow);
			// A Registered answer in RegisterExpireTrial mode still sets id to 0, so State keeps
			// using the trial rules.
			if (mode == Mode.RegisterExpireTrial && state.State == StateValues.Registered) {
				id = 0;
			} else {
				id = state.id;
			}
		}
		/// <summary>
		/// The offline check runs before the try, so its configuration error reaches the caller.
		/// Otherwise the call repeats while the web loader's handler returns true, and any other
		/// failure becomes an Undef OrderState with a localized message.
		/// </summary>
		public OrderState ValidateOnline(IWin32Window owner, Mode mode, string productName) {
			OrderState ret = CheckOfflineKey(mode, productName);
			if (ret != null) {
				return ret;
			}
			try {
				using (new Connection(owner)) {
					for (;;) {
						try {
							using (Reg r = new Reg()) {
								ret = r.ValidateUser3(CultureInfo.CurrentUICulture.LCID, mode, productName,
									MailAddress, ProductKey, id, OfflineKey.MachineId,
									Environment.OSVersion.Version.ToString(), AppMessage.IeVersion,
									Application2.ProductVersion.ToString(),
									Register.AppSettingsVersion);
							}
							break;
						} catch (Exception ex) {
							if (Solveto.Net.WebLoader.HandleError(owner, ex)) {
								continue;
							}
							throw;
						}
					}
					// Fields change only when the service gave a definite state.
					if (ret.State != StateValues.Undef) {
						ConvertFrom(mode, ret);
					}
				}
			} catch (InternetException ex) {
				AppMessage.CopyErrorString(ex);
				ret = new OrderState();
				ret.State = StateValues.Undef;
				ret.StateDetail = Resources.Format("RegNetError", ex.Message);
			} catch (Exception ex) {
				AppMessage.CopyErrorString(ex);
				ret = new OrderState();
				ret.State = StateValues.Undef;
				ret.StateDetail = Resources.Format("RegError", ex.Message);
			}
			return ret;
		}
		/// <summary>
		/// Returns null to fall through to online validation; a matching key becomes a permanent
		/// registration with id 1.
		/// </summary>
		private OrderState CheckOfflineKey(Mode mode, string productName) {
			if (!OfflineKey.AllowOfflineKey) {
				return null;		//	オフラインキーを受け付けない構成
			}
			if (!IsOfflineKey){
				return null;		//	オフラインキーでない場合何もしない 通常の認証に回す
			}
			if (mode == Mode.RentEveryTime) {
				throw new ApplicationException(Resources.GetString("RegConfigError"));
			}
			OrderState ret = new OrderState();
			if (CheckOfflineKey(productName)) {
				ret.State = StateValues.Registered;
				ret.Expire = DateTime.MaxValue.AddDays(-1);
				ret.id = 1;
				ret.Now = DateTime.Now;
				ConvertFrom(mode, ret);
			} else {
				ret.State = StateValues.NotMatch;
			}
			return ret;
		}
		/// <summary>
		/// True if ProductKey equals the key generated from the product name, MailAddress and any
		/// id in OfflineKey.MachineIds.
		/// </summary>
		bool CheckOfflineKey(string productName) {
			foreach (string id in OfflineKey.MachineIds) {
				string key = Scrambler.Scramble(productName, MailAddress, id);
				if (key == ProductKey) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Generated keys longer than six characters have a hyphen at index 6; keys without one go
		/// online.
		/// </summary>
		internal bool IsOfflineKey {
			get {
				return ProductKey.IndexOf('-') > 0;
			}
		}
	}
}
