/*
 * Hosts a small POP3 server. A background thread listens on a TCP port, accepts one client at a
 * time, and runs a Pop3ServerSession against message stores handed out by the factory.
 * MessageStore gives stores default ways to get a message's size and unique id by writing the
 * message to memory. After each session the listening socket is closed and ListenLoop opens a
 * fresh one, until an error other than an interrupt ends the thread or Stop closes the socket and
 * aborts the thread.
 */
using System;
using System.Collections;

namespace Solveto.Web.Mail {
	/// <summary>
	/// メッセージストアの実装を強制させるクラス
	/// </summary>
	public abstract class MessageStore : IMessageStore {
		System.Security.Cryptography.MD5 hash;
		public abstract int Count { get; }
		public abstract void WriteMessageTo(int imsg, System.IO.Stream stm);
		public abstract void Update(
			System.Collections.BitArray markReadMsgs, System.Collections.BitArray deleteMsgs
		);
		public virtual object SyncRoot {
			get {
				return this;
			}
		}
		/// <summary>
		/// The size is found by writing the whole message into a memory stream and taking its
		/// length, so each call costs a full copy of the message.
		/// </summary>
		public virtual long GetLength(int imsg) {
			System.IO.MemoryStream stm = new System.IO.MemoryStream();
			try {
				WriteMessageTo(imsg, stm);
				return stm.Length;
			} finally {
				stm.Close();
			}
		}
		public virtual string GetUidl(int imsg) {
			System.IO.MemoryStream stm = new System.IO.MemoryStream();
			try {
				WriteMessageTo(imsg, stm);
				if (hash == null) {
					hash = System.Security.Cryptography.MD5.Create();
				}
				byte[] msg = stm.ToArray();
				byte[] hashed = hash.ComputeHash(msg);
				// The 16-byte MD5 digest becomes a 24-character Base64 string, which fits the 1 to
				// 70 character limit the session checks.
				return System.Convert.ToBase64String(hashed);
			} finally {
				stm.Close();
			}
		}
	}

	public class Pop3Server : IDisposable {
		/// <summary>
		/// POP3サーバからメッセージストアを引き渡すためのオブジェクト
		/// </summary>
		public IMessageStoreFactory  MessageStoreFactory;

		/// <summary>
		/// PO3サーバのリスニングするポート
		/// </summary>
		public int Port = 110;

		private System.Threading.Thread _thread;
		private System.Net.Sockets.Socket Listener;

		//-------------------------------------------------------------------

		/// <summary>メッセージストア等の設定初期化</summary>
		public Pop3Server() {}
		public Pop3Server(IMessageStoreFactory factory) {
			MessageStoreFactory = factory;
		}

		/// <summary>後処理</summary>
		public void Dispose() {
			// リスニングの停止
			Stop();
		}

		//-------------------------------------------------------------------

		private int ListenBackLog {
			get { return 5; }
		}

		private string TraceCategory {
			get { return "Pop3Server"; }
		}

		//-------------------------------------------------------------------

		/// <summary>サーバースレッドの状態を得る</summary>
		public bool IsRunning {
			get { return _thread != null; }
		}

		/// <summary>サーバスレッドが動いていない時に限り、サーバスレッドへ移行</summary>
		public void EnsureRunning() {
			if (!IsRunning) {
				Start();
			}
		}

		/// <summary>サーバスレッドの開始</summary>
		public void Start() {
			if (IsRunning) {
				throw new InvalidOperationException(
					"PO3 server thread already running"
				);
			}
			_thread = new System.Threading.Thread(this.ListenLoop);
			_thread.IsBackground = true;
			_thread.Name = "Pop3Server.ListenLoop";
			_thread.Start();
		}

		/// <summary>サーバスレッドの停止</summary>
		public void Stop() {
			if (_thread == null) {
				return;
			}
			// The listener is closed under the same lock that Listen uses to clear it, so a thread
			// blocked in Accept is also woken by a socket error, not only by Interrupt and Abort.
			lock (this) {
				if (this.Listener != null) {
					this.Listener.Close();
				}
			}
			_thread.Interrupt();
			_thread.Abort();
			_thread = null;
		}

		/// <summary>リスニング中の例外処理付きリスニング</summary>
		private void ListenLoop() {
			// スレッドが停止されるまで繰り返す
			while (true) {
				// リスニングループ
				try {
					Listen();
				}// 例外処理
				catch (System.Net.Sockets.SocketException ex) {
					int error = ex.ErrorCode;
					// Only an interrupted call goes round the loop again. Any other socket error,
					// such as a failed Bind on a port already in use, ends the server thread.
					if (error != (int)System.Net.Sockets.SocketError.Interrupted) {
						// 割込み以外はリスニングを終える (再スローはプロセスを終わらせる)
						return;
					}
				}
				catch (System.IO.IOException) {
					// クライアントの切断はそのセッションだけの異常
				}
				catch (Exception) {
					// MessageStoreFactory未設定なども同様に終える
					return;
				}
			}
		}

		/// <summary>メール着信システムからの接続をリスニング</summary>
		private void Listen() {
			if (MessageStoreFactory == null) {
				throw new ArgumentNullException("MessageStoreFactory");
			}
			// The server listens on all interfaces, the loopback included.
			var localEP = new System.Net.IPEndPoint(System.Net.IPAddress.Any, Port);

			this.Listener = new System.Net.Sockets.Socket(
				localEP.Address.AddressFamily,
				System.Net.Sockets.SocketType.Stream,
				System.Net.Sockets.ProtocolType.Tcp
			);
			try {
				// Each pass binds, serves exactly one connection through Accept, and closes the
				// socket in the finally, so clients are served one after another.
				this.Listener.Bind(localEP);
				this.Listener.Listen(this.ListenBackLog);
				// ListenBackLogは、ネットワーク stackで管理される、
				// OSに依存する最大のpending queueサイズ。OSは、過大な値を自動的に調整する

				// メール着信要求の待ち受けと処理
				Accept(this.Listener);
			}
			finally {
				lock (this) {
					// 待ち受けソケットを解放
					this.Listener.Close();
					this.Listener = null;
				}
			}
		}

		/// <summary>メール着信要求の待ち受けと処理</summary>
		/// <param name="listener"></param>
		private void Accept(System.Net.Sockets.Socket listener) {
			// 接続要求を待ち受ける
			System.Net.Sockets.Socket client = listener.Accept();

			// セッションを処理し、終了後に接続ソケットをクローズする
			try {
				try {
					using (
						var session = new Pop3ServerSession(client, this.MessageStoreFactory)
					) {
						session.Run();
					}
				}// WSAEINTRは無視する
				catch (System.ComponentModel.Win32Exception e) {
					int error = e.NativeErrorCode;
					// A Win32Exception with the interrupted code is dropped so the server goes on
					// to listen again; any other is rethrown to ListenLoop.
					if (error == (int)System.Net.Sockets.SocketError.Interrupted) {
						// 割込みは無視する
					} else {
						throw;
					}
				}
			} finally {
				client.Close();
			}
		}
	}
}
