/*
 * Keeps a process-wide, reference-counted WinInet dial-up connection: each new instance auto-dials
 * if the machine is not connected, and each Dispose releases one reference, hanging up once the
 * count reaches zero, but only if this class did the dialing. All connection state is held in
 * static fields shared by every instance. The class also reads and toggles WinInet's process-wide
 * offline mode, exposes that toggle as a lazily created shared menu command, and can probe a URL,
 * retrying while the error handler asks for a retry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Solveto.Win32;
using Solveto.Windows.Forms;

namespace Solveto.Net {
	/// <summary>
	/// Webコネクションを操作するクラス。
	/// </summary>
	public class WebConnection : IDisposable {
		private static Command cmdOffline = null;
		private bool fDisposed = false;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="owner">
		/// Win32ウィンドウを表すオブジェクト
		/// </param>
		public WebConnection(IWin32Window owner) {
			// If dialing throws, the count is not incremented, so Dispose would release a
			// reference that was never taken.
			Use(owner);
		}

		/// <summary>
		/// IDisposableの実装
		/// </summary>
		public void Dispose() {
			// Guards against a second Dispose releasing another instance's reference from the
			// shared count.
			if(fDisposed) {
				return;
			}

			fDisposed = true;

			Unuse(null);

			GC.SuppressFinalize(this);
		}

		#region 自動接続関連
		private static bool Dialed = false;

		private static int UseCount = 0;
		private static bool HangupOnLastUnuse = true;

		private static void Use(IWin32Window owner) {
			if(!IsConnected) {
				AutoDial(owner);
				// Set only when this class started the dial, so a connection that already existed
				// is never hung up here.
				Dialed = true;
			}
			// Incremented whether or not dialing was needed, so every successful Use must be
			// paired with one Unuse.
			UseCount++;
		}
		private static void Unuse(IWin32Window owner) {
			// An extra Unuse at zero does nothing, so the count never goes negative.
			if(UseCount <= 0) {
				return;
			}

			UseCount--;

			// Hangs up on the 1 to 0 transition only, e.g. with three users the first two releases
			// leave the line up.
			if(HangupOnLastUnuse && Dialed && UseCount == 0) {
				AutoDialHangup();
				Dialed = false;
			}
		}
		private static void UnuseAll(IWin32Window owner) {
			if(UseCount <= 0) {
				return;
			}

			// Forcing the count to 1 makes the following Unuse take it to 0, e.g. 3 becomes 1 then
			// 0 and triggers the hangup check.
			UseCount = 1;
			Unuse(owner);
		}
		#endregion

		#region インターネット接続状態に関する基本的な情報
		private static bool IsConnected {
			//ConnectedState.Connected フラグが戻り値にセットされているか返します。
			get {
				WinInet.ConnectedState state;
				return WinInet.InternetGetConnectedState(out state, 0);
			}
		}
		private static bool IsConfigured {
			//ConnectedState.Configured フラグが戻り値にセットされているか返します。
			get {
				return InternetGetConnectedState(WinInet.ConnectedState.Configured);
			}
		}
		private static bool InternetGetConnectedState(WinInet.ConnectedState state) {
			WinInet.ConnectedState s;
			// The API's return value is ignored; only the flag bits it writes are tested against
			// the requested mask.
			WinInet.InternetGetConnectedState(out s, 0);
			return (s & state) != 0;
		}
		#endregion

		#region オートダイヤル操作メソッド
		/// <summary>
		/// 関連付けられたダイヤルアップ設定で接続します。(オートダイヤル使用時のみ)
		/// </summary>
		/// <param name="parent">親ウィンドウ</param>
		private static void AutoDial(IWin32Window parent) {
			Trace.WriteLine("Solveto.Web.WebConnection.AutoDial: Connecting...");
			// A false return becomes a Win32Exception built from the last Win32 error.
			if(!WinInet.InternetAutodial(WinInet.AutoDial.ForceOnline, parent != null ? parent.Handle : IntPtr.Zero)) {
				throw new Win32Exception();
			}
			// Dialing can return success without connecting, so a missing connection with no
			// configured dial setting is reported as a connect failure.
			if(!IsConnected && !IsConfigured) {
				//オートダイヤルに使用する接続設定がない
				throw new WebException(Resources.GetString("InternetNoDefaultDial"), WebExceptionStatus.ConnectFailure);
			}
		}

		/// <summary>
		/// オートダイアルをHangupします。
		/// </summary>
		private static void AutoDialHangup() {
			if(!WinInet.InternetAutodialHangup(0)) {
				throw new Win32Exception();
			}
		}
		#endregion

		/// <summary>
		/// プロセス全体のオフライン状態を取得または設定します
		/// </summary>
		public static bool IsGlobalOffline {
			get {
				WinInet.InternetState state;
				// The option is read as one 32-bit value, so size is 4 bytes.
				uint size = (uint)Marshal.SizeOf(typeof(uint));
				bool ret = WinInet.InternetQueryOption(
					IntPtr.Zero, WinInet.InternetOption.ConnectedState, out state, ref size
				);
				// A failed query is reported as online rather than thrown.
				if(!ret) {
					return false;
				}
				return (state & WinInet.InternetState.DisconnectedByUser) != 0;
			}
			set {
				WinInet.INTERNET_CONNECTED_INFO connected_info;
				connected_info = new WinInet.INTERNET_CONNECTED_INFO();
				// Going offline sets both the user-disconnected state and the forced-disconnect
				// flag; going online clears the flags.
				if(value) {
					connected_info.dwConnectedState = WinInet.InternetState.DisconnectedByUser;
					connected_info.dwFlags = WinInet.ISO.ForceDisconnected;
				} else {
					connected_info.dwConnectedState = WinInet.InternetState.Connected;
					connected_info.dwFlags = WinInet.ISO.None;
				}
				if(!WinInet.InternetSetOption(
				     IntPtr.Zero, WinInet.InternetOption.ConnectedState, ref connected_info,
				     (uint)Marshal.SizeOf(typeof(WinInet.INTERNET_CONNECTED_INFO)))
				) {
					throw new Win32Exception();
				}
			}
		}

		#region オフライン操作に関する操作
		/// <summary>
		/// オフライン操作のコマンドを取得します
		/// </summary>
		public static Command OfflineCommand {
			get {
				// Created once and then shared by every caller, so all menus show the same checked
				// state.
				if(cmdOffline != null) {
					return cmdOffline;
				}

				cmdOffline = new Command(
					"WebConnection.Offline",	//$NON-NLS-1$
					"オフライン作業(&W)",
					-1,
					new EventHandler(OnToggleOffline), new EventHandler(OnUpdateOffline),
					Shortcut.None
				);
				return cmdOffline;
			}
		}
		private static void OnToggleOffline(object sender, EventArgs e) {
			IsGlobalOffline = !IsGlobalOffline;
		}
		private static void OnUpdateOffline(object sender, EventArgs e) {
			// cmdOffline is non-null here because this handler is only wired up when the command
			// is created.
			cmdOffline.Checked = IsGlobalOffline;
		}
		#endregion

		#region Ping操作
		private const string DefaultPingUrl = "http://www.google.com/c.gif";

		/// <summary>
		/// 指定した規定の URL に ping します。
		/// </summary>
		/// <param name="owner">
		/// オーナーウィンドウ
		/// </param>
		public static void Ping(IWin32Window owner) {
			Ping(owner, DefaultPingUrl, true);
		}

		/// <summary>
		/// 指定した URL に接続コマンドを発行し、エラーをハンドルします。
		/// </summary>
		/// <param name="owner">
		/// オーナーウィンドウ
		/// </param>
		/// <param name="url">
		/// ターゲット URL 。
		/// </param>
		/// <param name="fIgnore404">
		/// HTTP_STATUS_NOT_FOUND (404) により停止を無視するかどうか
		/// </param>
		public static void Ping(IWin32Window owner, string url, bool fIgnore404) {
			while(true) {
				try {
					using(WebLoader loader = new WebLoader(url)) {
						WebResponse response = loader.GetResponse();
						response.Close();
					}
				} catch(Exception err) {
					// When the handler returns true the whole request is repeated, so the loop
					// runs until it succeeds or the error is not retried.
					if(WebLoader.HandleError(owner, err)) {
						//操作して再接続する
						continue;
					}
					HttpStatusCode status = WebLoader.GetHttpStatusCode(err);
					// A 304 means the server answered, so it counts as success.
					if(status == HttpStatusCode.NotModified) {	//304
						break;
					}
					if(status != HttpStatusCode.NotFound || !fIgnore404) {	//404
						// Rethrows with the original stack for any other status, or for a 404 when
						// fIgnore404 is false.
						throw;
					}
					break;
				}
				break;
			}
		}
		#endregion
	}
}
