/*
 * Defines the contract between a POP3 server and its mail storage. The factory checks a user name
 * and password and returns that user's store. The store counts, sizes and writes messages by
 * 0-based number, and on QUIT takes bit arrays of read and deleted messages, indexed the same way.
 */
using System.Collections;
using System.IO;

namespace Solveto.Web.Mail {
	/// <summary>
	/// POP3サーバが扱うメールボックス (メッセージ番号は0から)
	/// </summary>
	public interface IMessageStore {
		int Count { get; }
		void WriteMessageTo(int imsg, Stream stm);
		/// <summary>QUIT時に、読んだメッセージと削除するメッセージを反映する</summary>
		void Update(BitArray markReadMsgs, BitArray deleteMsgs);
		/// <summary>POP3セッションの間ロックされる</summary>
		object SyncRoot { get; }
		long GetLength(int imsg);
		/// <summary>1～70文字、nullはUIDL非対応</summary>
		string GetUidl(int imsg);
	}

	/// <summary>
	/// ユーザ名とパスワードからメッセージストアを得る
	/// </summary>
	public interface IMessageStoreFactory {
		/// <summary>拒否するときはnull</summary>
		IMessageStore Login(string user, string password);
	}
}
