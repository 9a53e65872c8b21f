/*
 * Serializes a System.Web.Mail MailMessage into an RFC 822 header block followed by its body,
 * written to a caller's stream. Write(stm, msg, date) creates a writer and adds the Date header.
 * The private Write then picks header and body encodings, adds the address, subject and MIME
 * headers, and flushes them as one encoded block with the blank separator line. Last, it writes
 * the body bytes. Headers accumulates in a StringBuilder until FlushHeaders, so every header must
 * be added before the flush.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Mail;

namespace Solveto.Web.Mail
{
	/// <summary>
	/// RFC 822 形式のメッセージをエンコードするクラスです。
	/// </summary>
	public class Rfc822MessageWriter 
	{
		private Stream Stream;
		private Encoding HeaderEncoding;
		private Encoding BodyEncoding;
		private StringBuilder Headers;

		private Rfc822MessageWriter(Stream stm) 
		{
			this.Stream = stm;
		}

		/// <summary>
		/// メッセージを書き込みます。
		/// </summary>
		/// <param name="stm">出力先ストリーム</param>
		/// <param name="msg">msg</param>
		public static void Write(Stream stm, MailMessage msg) 
		{
			Write(stm, msg, DateTime.UtcNow);
		}

		/// <summary>
		/// メッセージを書き込みます。
		/// </summary>
		/// <param name="stm">出力先ストリーム</param>
		/// <param name="msg">msg</param>
		/// <param name="date">日付</param>
		public static void Write(Stream stm, MailMessage msg, DateTime date) 
		{
			Rfc822MessageWriter mw = new Rfc822MessageWriter(stm);

			// Order matters: Date lands first in the buffer, and since it is pure ASCII it needs
			// no HeaderEncoding, which is only set inside the Write call below.
			mw.WriteHeader(date);
			mw.Write(msg);
		}

		private void Write(MailMessage msg) 
		{
			// Must run before WriteHeaders, because EncodeMimeHeader and FlushHeaders read
			// HeaderEncoding; a null BodyEncoding falls back to Encoding.Default in the setter.
			this.Encoding	= msg.BodyEncoding;

			// ヘッダはストリームに追加
			this.WriteHeaders(msg);
			this.FlushHeaders();

			// 本文は直接ストリームに書き込み
			if (msg.Body != null) 
			{
				byte[] bytes = this.BodyEncoding.GetBytes(msg.Body);
				Stream.Write(bytes, 0, bytes.Length);
			}
		}
		
		private Encoding Encoding 
		{
			set
			{
				Encoding encoding = value != null ? value : Encoding.Default;

				// The encoding is looked up again by its HeaderName and BodyName, so the bytes
				// written use whichever encoding those names designate, which can differ from the
				// one passed in.
				this.HeaderEncoding	= Encoding.GetEncoding(encoding.HeaderName);
				this.BodyEncoding	= Encoding.GetEncoding(encoding.BodyName);
			}
		}

		private void WriteHeader(DateTime date) 
		{
			// date を収集
			// RFC 1123 で定義されている Date Time 文字列で固定長
			System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
			// date must already be UTC: the RFC 1123 pattern appends the literal GMT without
			// converting, which holds for the overload that passes DateTime.UtcNow; the invariant
			// culture keeps English day and month names.
			this.WriteHeader("Date", date.ToString(ci.DateTimeFormat.RFC1123Pattern, ci));
		}
		
		private void WriteHeaders(MailMessage msg) 
		{
			// ヘッダ情報を収集
			this.WriteHeader("From", this.EncodeAddresses(msg.From));
			this.WriteHeader("To", this.EncodeAddresses(msg.To));
			this.WriteHeader("Cc", this.EncodeAddresses(msg.Cc));
			this.WriteHeader("Bcc", this.EncodeAddresses(msg.Bcc));
			this.WriteHeader("Subject", msg.Subject);

			// 本文メッセージの書式を指示する
			// 指定されたフォーマットを優先する
			if (msg.Body != null) 
			{
				this.Headers.Append("MIME-Version: 1.0\r\n");
				this.Headers.Append("Content-Type: ");
				this.Headers.Append((msg.BodyFormat == MailFormat.Html) ? "text/html" : "text/plain");
				if (this.BodyEncoding != null) 
				{
					this.Headers.Append("; charset=");
					this.Headers.Append(this.BodyEncoding.BodyName);
				}
				this.Headers.Append("\r\n");
				this.Headers.Append("Content-Transfer-Encoding: 8bit\r\n");
			}
		}

		private void WriteHeader(string fieldName, string value) 
		{
			// 値がなければ無視
			if (value == null) 
			{
				return;
			}
			
			// ヘッダは構造化フィールド
			// フィールド名: フィールド本体\r\n

			// ヘッダをキャッシュしておく領域がない場合は生成
			if (this.Headers == null) 
			{
				this.Headers = new StringBuilder();
			}

			// ヘッダ生成
			this.Headers.Append(fieldName);
			this.Headers.Append(": ");
			this.Headers.Append(this.EncodeMimeHeader(value));
			this.Headers.Append("\r\n");
		}

		private string EncodeMimeHeader(string value) 
		{
			if (value == null) 
			{
				return null;
			}

			if (IsAsciiPrintable(value)) 
			{
				return value;
			}

			try 
			{
				return EncodeMimeHeader(value, this.HeaderEncoding);
			} 
			catch (NotSupportedException) // 普通はあり得ないと思うが・・・
			{
				// サポートされてなければ UTF-8 でサポート
				return EncodeMimeHeader(value, Encoding.UTF8);
			}
		}

		/// <summary>
		/// 宛先は表示名だけをエンコードし、&lt;アドレス&gt; はそのまま残す
		/// </summary>
		private string EncodeAddresses(string value) 
		{
			if (value == null) 
			{
				return null;
			}
			// Comma and semicolon both separate recipients, and only the text before the last '<'
			// is encoded, so 'Name <a>; b' becomes 'Name <a>, b'; an entry starting with '<'
			// (index 0) is encoded whole and stays unchanged if ASCII.
			string[] list = value.Split(',', ';');
			for (int i = 0; i < list.Length; i++) 
			{
				string address = list[i].Trim();
				int lt = address.LastIndexOf('<');
				list[i] = lt > 0 ? this.EncodeMimeHeader(address.Substring(0, lt).TrimEnd()) + " " + address.Substring(lt) : this.EncodeMimeHeader(address);
			}
			return string.Join(", ", list);
		}

		private static string EncodeMimeHeader(string value, Encoding encoding) 
		{
			// Produces one B-encoded word: 'é' under UTF-8 gives =?utf-8?B?w6k=?=, the Base64 of
			// the bytes C3 A9.
			return string.Concat("=?",
				encoding.HeaderName,
				"?B?",
				Convert.ToBase64String(encoding.GetBytes(value)),
				"?="
				);
		}

		private static bool IsAsciiPrintable(string value) 
		{
			foreach (char c in value) 
			{
				// Space through tilde counts as printable; a tab, CR, LF or any non-ASCII char
				// forces encoding, and an empty string passes as printable.
				if (!(' ' <= c && c <= '~')) 
				{
					return false;
				}
			}

			return true;
		}

		private void FlushHeaders() 
		{
			// ヘッダがなければ無視
			if (this.Headers == null) 
			{
				return;
			}

			// ヘッダ／本文区切りを出力してストリームに書き出し
			this.Headers.Append("\r\n");
			// The whole block, blank separator line included, goes out in HeaderEncoding; encoded
			// words are already ASCII, so only an unencoded '<addr>' part can produce non-ASCII
			// bytes here.
			byte[] header = this.HeaderEncoding.GetBytes(this.Headers.ToString());
			this.Stream.Write(header, 0, header.Length);
			this.Headers = null;
		}
	}
}
