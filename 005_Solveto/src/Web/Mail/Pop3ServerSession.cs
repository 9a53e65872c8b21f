/*
 * Runs one POP3 conversation over a connected socket, reading command lines and answering with +OK
 * or -ERR. The session starts in the authorization state. A successful PASS gets a store from the
 * factory, locks it and records its message count and size, which puts the session in the
 * transaction state until the store is set back to null. RETR and DELE only set bits in two
 * BitArrays indexed from zero, and the marks reach the store only through Update on QUIT. Run ends
 * on QUIT or when the client closes the stream.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Collections;

namespace Solveto.Web.Mail {
	public class Pop3ServerSession : IDisposable {
		const string ErrorPrefix = "-ERR ";
		const string OkPrefix    = "+OK ";

		IMessageStore _messageStore = null;
		NetworkStream Stream;
		StreamReader  Reader;
		StreamWriter  Writer;

		IMessageStoreFactory MessageStoreFactory;

		int MessageCount;
		long MessageBytes;
		BitArray MarkReadMsgs;
		BitArray DeleteMsgs;
		string UserName;
		public Pop3ServerSession(Socket socket, IMessageStoreFactory factory) {
			if (socket == null) {
				throw new ArgumentNullException("Socket");
			}
			this.Handler = socket;
			if (factory == null) {
				throw new ArgumentException("MessageStoreFactory");
			}
			this.MessageStoreFactory = factory;
		}

		public void Dispose() {
			this.MessageStore = null;
			this.Handler = null;
		}

		Socket Handler {
			// Replacing the socket first closes the writer and reader, which closes the
			// NetworkStream and, because the stream owns it, the socket too; a null value only
			// closes.
			set {
				if (Writer != null) {
					Writer.Close();
					Writer = null;
				}
				if (Reader != null) {
					Reader.Close();
					Reader = null;
				}
				if (value != null) {
					Stream = new NetworkStream(value, true);
					// Lines are read and written in the system's default ANSI code page; a UTF-8
					// default (Mono) goes without the byte-order mark, which clients reject.
					Encoding enc = Encoding.Default is UTF8Encoding ? new UTF8Encoding(false) : Encoding.Default;
					Reader = new StreamReader(Stream, enc, false, 1024);
					Writer = new StreamWriter(Stream, enc, 1024);
					Writer.NewLine = "\r\n";	// POP3 lines end in CRLF on every platform
				}
			}
		}

		IMessageStore MessageStore {
			get {
				return _messageStore;
			}
			set {
				// The store's SyncRoot monitor is held for as long as it is the current store, so
				// a second session whose store shares that SyncRoot blocks in Enter until this one
				// lets go. Enter and Exit both run on the session's own thread, as Monitor
				// requires.
				if (value == this.MessageStore) {
					return;
				}
				if (this.MessageStore != null) {
					System.Threading.Monitor.Exit(this.MessageStore.SyncRoot);
					IDisposable disp = _messageStore as IDisposable;
					if (disp != null) {
						disp.Dispose();
					}
				}
				_messageStore = value;
				if (value != null) {
					System.Threading.Monitor.Enter(this.MessageStore.SyncRoot);
					// 初期化
					MessageCount = this.MessageStore.Count;
					MessageBytes = 0;
					for (int i = 0; i < MessageCount; i++) {
						MessageBytes += this.MessageStore.GetLength(i);
					}
					OnReset();
				}
			}
		}

		void EnsureAuthorizationState() {
			if (this.MessageStore != null) {
				throw new ApplicationException(
					"Command is not valid in this state."
				);
			}
		}

		void EnsureTransactionState() {
			if (this.MessageStore == null) {
				throw new ApplicationException(
					"Command is not valid in this state."
				);
			}
		}

		void EnsureValidMessageIndex(int msg) {
			EnsureTransactionState();
			int count = MessageCount;
			if ((msg < 0) || (msg >= count)) {
				throw new ApplicationException(
					string.Format("no such message, only {0} messages in maildrop", count)
				);
			}
			// A message marked for deletion counts as gone for the rest of the session, while the
			// numbers of the other messages do not shift.
			if (DeleteMsgs[msg]) {
				throw new ApplicationException(
					string.Format("message {0} already deleted", msg + 1)
				);
			}
		}

		
		public void Run() {
			try {
				this.WriteCommandResponse("POP3 server ready");
				this.Writer.Flush();
				string cmd = null;
				do {
					// ReadLine returns null when the client closes the connection, which ends the
					// loop as QUIT does, but without calling Update.
					cmd = Reader.ReadLine();
				} while (cmd != null && !OnCommand(cmd));
			} finally {
				// Setting the store to null releases its monitor and disposes it, also when the
				// client drops or a write fails.
				this.MessageStore = null;
			}
		}

		bool OnCommand(string cmd) {
			bool signoff = false;
			try {
				string[] args = cmd.Trim().Split( ' ' );
				var command = args[0].ToUpper();
				switch (command) {
					case "USER":
						EnsureAuthorizationState();
						UserName=args[1];
						WriteLine(OkPrefix);
						break;
					case "PASS":
						OnLogin(args[1]);
						break;
					case "STAT":
						OnStatus();
						break;
					case "LIST":
						OnList(args);
						break;
					case "RETR":
						OnRetrieve(args);
						break;
					case "DELE":
						OnDelete(args);
						break;
					case "NOOP":
						this.WriteLine(OkPrefix);
						break;
					case "RSET":
						OnReset();
						WriteLine(OkPrefix);
						break;
					case "UIDL":
						OnUidl(args);
						break;
					case "QUIT":
						// In the authorization state QUIT only signs off; in the transaction state
						// the read and delete marks go to the store first.
						signoff = true;
						if (MessageStore != null) {
							OnUpdate();
						}
						WriteCommandResponse("POP3 server signing off");
						break;
					default:
						WriteLine("-ERR no such command");
						break;
				}
			} catch (Exception err) {
				this.Write(ErrorPrefix);
				var s = err.Message;
				// 最初のLF/CRで切る
				int end = s.IndexOf('\r'), lf = s.IndexOf('\n');
				// Only the first line of the message is sent. For "a\r\nb" the CR at 1 comes
				// before the LF at 2, so "a" is kept.
				if (0 <= lf && (end < 0 || lf < end)) {
					end = lf;
				}
				if (0 <= end) {
					s = s.Substring(0, end);
				}
				WriteLine(s);
			}
			Writer.Flush();
			return signoff;
		}

		void OnLogin(string password) {
			EnsureAuthorizationState();
			if (UserName == null || UserName.Length == 0) {
				throw new ApplicationException("No USER command yet.");
			}
			// If Login returns null the setter does nothing, and the session stays in the
			// authorization state.
			this.MessageStore = MessageStoreFactory.Login(UserName, password);
			if (this.MessageStore == null) {
				throw new ApplicationException("No MessageStore");
			}
			WriteCommandResponse("User successfully logged on.");
		}

		void OnStatus() {
			EnsureTransactionState();
			int count;
			long bytes = LiveBytes(out count);
			WriteCommandResponse("{0} {1}", count, bytes);
		}

		/// <summary>
		/// DELEでマークされたメッセージを除いた数とオクテット数 (RFC 1939)
		/// </summary>
		long LiveBytes(out int count) {
			long bytes = 0;
			count = 0;
			for (int i = 0; i < MessageCount; i++) {
				if (!DeleteMsgs[i]) {
					count++;
					bytes += this.MessageStore.GetLength(i);
				}
			}
			return bytes;
		}

		void OnList(string[] args) {
			EnsureTransactionState();
			int count = this.MessageCount;
			if (args.Length <= 1) {
				int live;
				long bytes = LiveBytes(out live);
				WriteCommandResponse("{0} messages ({1} octets)",
					live, bytes
				);
				for (int i = 0; i < count; i++) {
					if (!DeleteMsgs[i]) {
						WriteLine("{0} {1}",
							i + 1, this.MessageStore.GetLength(i)
						);
					}
				}
				WriteLine(".");
			} else {
				for (int i = 1; i < args.Length; i++) {
					// Client numbers start at 1, so LIST 3 checks and reports index 2. A
					// non-number throws FormatException, which is answered with -ERR.
					int msg = int.Parse(args[i]) - 1;
					EnsureValidMessageIndex(msg);
					WriteCommandResponse("{0} {1}",
						msg + 1, this.MessageStore.GetLength(msg)
					);
				}
			}
		}

		void OnRetrieve(string[] args) {
			EnsureTransactionState();
			if (args.Length <= 1) {
				throw new ApplicationException("message number required");
			}
			for (int i = 1; i < args.Length; i++) {
				int msg = int.Parse(args[i]) - 1;
				EnsureValidMessageIndex(msg);
				// メールを既読にマーク
				MarkReadMsgs[msg] = true;
				WriteCommandResponse("{0} octets", this.MessageStore.GetLength(msg));
				// The dot-stuffed message bytes go straight to the NetworkStream, so buffered writer text must
				// be flushed first to keep the order right.
				this.Writer.Flush();
				MemoryStream src = new MemoryStream(), dst = new MemoryStream();
				this.MessageStore.WriteMessageTo(msg, src);
				int prev = '\n';
				foreach (byte b in src.ToArray()) {
					// 行頭の '.' は二重にする (dot-stuffing)
					if (b == '.' && prev == '\n') {
						dst.WriteByte((byte)'.');
					}
					dst.WriteByte(b);
					prev = b;
				}
				// If the message does not end in LF, a CRLF is added so that the closing dot
				// starts its own line.
				dst.WriteTo(Stream);
				// 終端の "." は行頭に置く
				WriteLine(prev == '\n' ? "." : "\r\n.");
			}
		}

		void OnDelete(string[] args) {
			EnsureTransactionState();
			if (args.Length <= 1) {
				throw new ApplicationException("message number required");
			}
			for (int i = 1; i < args.Length; i++) {
				int msg = int.Parse(args[i]) - 1;
				EnsureValidMessageIndex(msg);
				// メールに削除をマーク
				DeleteMsgs[msg] = true;
				WriteCommandResponse("message {0} deleted", msg + 1);
			}
		}

		/// <summary>
		/// 参照フラグと削除フラグを初期化する
		/// </summary>
		void OnReset() {
			MarkReadMsgs = new BitArray(MessageCount);
			DeleteMsgs = new BitArray(MessageCount);
		}

		/// <summary>
		/// UIDLコマンドを要求されると、このメソッドが呼びだされる
		/// </summary>
		/// <param name="args">UIDLの引き数</param>
		void OnUidl(string[] args) {
			EnsureTransactionState();
			int count = MessageCount;
			if (args.Length <= 1) {
				if (count > 0) {
					// Asking for the first id before +OK is written lets a store that cannot give
					// ids fail with a plain -ERR instead of a half-written list.
					this.GetUidl(0);
				}
				this.WriteLine(OkPrefix);
				for (int i = 0; i < count; i++) {
					// 引数なし、かつ、メールが削除されていない時（生きている時）
					if (!DeleteMsgs[i]) {
						WriteLine("{0} {1}", i + 1, this.GetUidl(i));
					}
				}
				WriteLine(".");
			} else {
				// ex.) UIDL 1 2
				for (int i = 1; i < args.Length; i++) {
					int msg = int.Parse(args[i]) - 1;
					EnsureValidMessageIndex(msg);
					var value = this.GetUidl(msg);
					WriteCommandResponse("{0} {1}", msg + 1, value);
				}
			}
		}

		string GetUidl(int imsg) {
			string uidl = this.MessageStore.GetUidl(imsg);
			if (uidl == null) {
				throw new NotSupportedException("UIDL not supported by this MessageStore");
			}
			if (uidl.Length < 1 || uidl.Length > 70) {
				throw new InvalidOperationException("UIDL is too long or zero: Length=" + uidl.Length);
			}
			return uidl;
		}

		void OnUpdate() {
			EnsureTransactionState();
			this.MessageStore.Update(MarkReadMsgs, DeleteMsgs);
		}

		void WriteCommandResponse(string format, params object[] args) {
			this.Write(OkPrefix);
			this.WriteLine(format, args);
		}

		void WriteCommandResponse(string response) {
			this.Write(OkPrefix);
			this.WriteLine(response);
		}

		public void Write(string value) {
			Writer.Write(value);
		}

		public void WriteLine(string value) {
			Writer.WriteLine(value);
		}

		public void WriteLine(string format, params object[] args) {
			Writer.WriteLine(format, args);
		}
	}
}
