/*
 * Builds product keys from a product name, a mail address and a 12-digit hex machine id, and
 * scrambles the stored licence record. Each input is mapped to _charmap characters, the three
 * results are interleaved one character at a time, and a hyphen follows every six characters.
 */
namespace ObvaDex {
	using System;
	using System.Text;
	using System.Security.Cryptography;
	using System.Globalization;

	/// <summary>
	/// 文字を暗号化する
	/// </summary>
	class Scrambler {

		/// <summary>
		/// 暗号に使用する文字
		/// </summary>
		static char[] _charmap = new char[] {
			'T', 'H', 'E', '2', 'Q', 'U', 'C', 'K', '3', 'B', 'R', 'W', 'N', '4',
			'F', 'X', '5', 'J', 'M', 'P', 'S', '6', 'V', '7', 'L', 'A', 'Z', 'Y', '8', 'D', 'G', '9'
		};
		/// <summary>
		/// ハイフン挿入間隔
		/// </summary>
		private const int HyphenEvery = 6;
		/// <summary>
		/// 製品キー暗号化
		/// </summary>
		/// <param name="prod">製品名</param>
		/// <param name="mail">メールアドレス</param>
		/// <param name="macid">MachineID 12桁</param>
		/// <returns>暗号文</returns>
		public static string Scramble(string prod, string mail, string macid) {
			// Returns null for a mail without '@', or a machine id that is not exactly 12 hex
			// digits.
			if (mail.IndexOf('@') < 0 || macid.Length != 12) {
				return null;
			}
			try {
				ulong ul = ulong.Parse(macid, NumberStyles.HexNumber);
				return Scramble(prod, mail, ul);
			} catch {
				return null;
			}
		}
		/// <summary>
		/// 製品キー暗号化
		/// </summary>
		/// <param name="prod">製品名</param>
		/// <param name="mail">E-MailAddress</param>
		/// <param name="ul">MachineID</param>
		/// <returns>暗号文</returns>
		private static string Scramble(string prod, string mail, ulong ul) {
			string sprod = Scramble(prod);
			string smail = Scramble(mail);
			string sulong = Scramble(ul);
			int ulen = sulong.Length;
			int plen = sprod.Length;
			int vlen = smail.Length;
			StringBuilder sb = new StringBuilder();
			// Takes one character from each string per round until all run out: "AB", "C" and "DE"
			// give "ACDBE".
			for (int i = 0; i < ulen || (i < plen || i < vlen); i++) {
				if (i < ulen) {
					sb.Append(sulong[i]);
				}
				if (i < plen) {
					sb.Append(sprod[i]);
				}
				if (i < vlen) {
					sb.Append(smail[i]);
				}
			}
			ulen = sb.Length;
			// Each insert lengthens the text, so ulen grows and i skips past the hyphen: 14
			// characters become 6-6-2, with hyphens at indexes 6 and 13.
			for (int i = HyphenEvery; i < ulen; i++, ulen++, i += HyphenEvery) {
				sb.Insert(i, '-');
			}
			return sb.ToString();
		}
		private static string Scramble(string s) {
			s = s.ToUpper();
			int len = s.Length;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < len; i++) {
				char c = s[i];
				if (char.IsUpper(c)) {
					int ci = c - 'A';
					sb.Append(_charmap[ci]);
					// At most 7 mapped letters are kept; digits and other non-letters are dropped.
					if (sb.Length == 7) {
						break;
					}
				}
			}
			return sb.ToString();
		}
		private static string Scramble(ulong ul) {
			ul = ScrambleBits(ul);
			StringBuilder sb = new StringBuilder();
			// Five bits per character, lowest first; it stops once the remaining bits are zero.
			while (ul != 0) {
				int c = (int)(ul & 0x1F);
				ul >>= 5;
				sb.Append(_charmap[c]);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Collects the masked bits of ul in reverse order, up to the highest set one, and XORs the
		/// result back onto ul.
		/// </summary>
		private static ulong ScrambleBits(ulong ul) {
			ulong ul2 = ul & 0x5555555555555555UL;
			ulong ul3 = 0;
			for (ulong ult = ul2; ult != 0; ult >>= 1) {
				ul3 <<= 1;
				ul3 |= ult & 1;
			}
			return ul3 ^ ul;
		}
		/// <summary>
		/// Scrambles the stored licence record in place; the same call restores it.
		/// </summary>
		public static void ReversibleScramble(byte[] data) {
			// The XOR stream restarts from the same seed on every call and depends only on the
			// byte index, so a second call restores the data.
			uint x = 0x6A09E667;
			for (int i = 0; i < data.Length; i++) {
				x = x * 1103515245 + 12345;
				data[i] ^= (byte)(x >> 16);
			}
		}
	}
}
