// Stand-in for the MS-IME COM object "MSIME.Japan" (IFELanguage2): readings and words from MeCab (libmecab2, mecab-ipadic-utf8).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Solveto.Win32
{
	internal class MsImeJapan : IFELanguage2
	{
		[DllImport("libmecab.so.2")] static extern IntPtr mecab_new2(string arg);
		[DllImport("libmecab.so.2")] static extern IntPtr mecab_sparse_tostr2(IntPtr mecab, byte[] str, UIntPtr len);
		[DllImport("libmecab.so.2")] static extern IntPtr mecab_strerror(IntPtr mecab);
		[DllImport("libmecab.so.2")] static extern void mecab_destroy(IntPtr mecab);

		IntPtr mecab;

		struct Word { public int Pos, Len; public string Read; public MsIme.PartOfSpeechJapan Part; }

		public void Open()
		{
			// The default dictionary of /etc/mecabrc (Debian: ipadic-utf8).
			mecab = mecab_new2("");
			if (mecab == IntPtr.Zero)
				throw new COMException("MeCab: " + Utf8(mecab_strerror(IntPtr.Zero)));
		}

		public void Close()
		{
			if (mecab != IntPtr.Zero)
				mecab_destroy(mecab);
			mecab = IntPtr.Zero;
		}

		public int GetConversionModeCaps()
		{
			return 0;
		}

		public string GetPhonetic(string value, int start, int length)
		{
			string text = length < 0 ? value.Substring(start - 1) : value.Substring(start - 1, length);
			StringBuilder read = new StringBuilder();
			int at = 0;
			foreach (Word w in Parse(text)) {
				read.Append(text, at, w.Pos - at).Append(w.Read);
				at = w.Pos + w.Len;
			}
			return read.Append(text, at, text.Length - at).ToString();
		}

		/// <summary>One CoTaskMem block: MORRSLT, WDDs, reading-to-input table, output (= input) and reading.</summary>
		public MsIme.HRESULT GetMorphResult(MsIme.Request request, MsIme.Mode mode, int cch, string input, IntPtr pfCInfo, out IntPtr result)
		{
			// request, mode and pfCInfo are never read in this stub: every call analyses the input
			// once with MeCab in the same way, unlike Windows' IFELanguage, which follows the
			// requested conversion type and mode.
			result = IntPtr.Zero;
			if (input == null)	// one analysis gives every word: nothing left to continue
				return MsIme.HRESULT.E_NOT_SUFFICIENT_BUFFER;
			string text = input.Substring(0, cch);
			List<Word> words = Parse(text);
			List<MsIme.WDD> wdds = new List<MsIme.WDD>();
			StringBuilder read = new StringBuilder();
			List<short> toInput = new List<short>();
			int at = 0;
			foreach (Word w in words) {
				for (; at < w.Pos; at++) {
					toInput.Add((short)at);
					read.Append(text[at]);
				}
				MsIme.WDD d = new MsIme.WDD();
				d.wDispPos = (short)w.Pos;
				d.cchDisp = (short)w.Len;
				d.wReadPos = (short)read.Length;
				d.cchRead = (short)w.Read.Length;
				d.nPos = w.Part;
				wdds.Add(d);
				read.Append(w.Read);
				for (int i = 0; i < w.Read.Length; i++)
					toInput.Add((short)w.Pos);
				at = w.Pos + w.Len;
			}
			int head = Marshal.SizeOf(typeof(MsIme.MORRSLT)), wddSize = Marshal.SizeOf(typeof(MsIme.WDD));
			int wddAt = head, mapAt = wddAt + wddSize * wdds.Count, outAt = mapAt + 2 * toInput.Count;
			int readAt = outAt + 2 * (text.Length + 1), size = readAt + 2 * (read.Length + 1);
			IntPtr block = Marshal.AllocCoTaskMem(size);
			MsIme.MORRSLT r = new MsIme.MORRSLT();
			r.dwSize = (uint)size;
			r.cchOutput = (ushort)text.Length;
			r.cchRead = (ushort)read.Length;
			r.pchInputPos = block + mapAt;
			r.pWDD = block + wddAt;
			r.cWDD = wdds.Count;
			Marshal.StructureToPtr(r, block, false);
			Marshal.WriteIntPtr(block, (int)Marshal.OffsetOf(typeof(MsIme.MORRSLT), "pwchOutput"), block + outAt);
			Marshal.WriteIntPtr(block, (int)Marshal.OffsetOf(typeof(MsIme.MORRSLT), "pwchRead"), block + readAt);
			for (int i = 0; i < wdds.Count; i++)
				Marshal.StructureToPtr(wdds[i], block + wddAt + i * wddSize, false);
			if (toInput.Count > 0)
				Marshal.Copy(toInput.ToArray(), 0, block + mapAt, toInput.Count);
			Marshal.Copy((text + "\0").ToCharArray(), 0, block + outAt, text.Length + 1);
			Marshal.Copy((read + "\0").ToCharArray(), 0, block + readAt, read.Length + 1);
			result = block;
			return MsIme.HRESULT.S_OK;
		}

		/// <summary>Words of MeCab's default output ("surface\tPOS,...,base,reading,pronunciation"), placed in the text; the reading in hiragana, the surface when there is none.</summary>
		List<Word> Parse(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			string output;
			lock (this)
				output = Utf8(mecab_sparse_tostr2(mecab, bytes, (UIntPtr)bytes.Length));
			List<Word> words = new List<Word>();
			int at = 0;
			foreach (string line in output.Split('\n')) {
				int tab = line.IndexOf('\t');
				if (tab <= 0)
					continue;
				string surface = line.Substring(0, tab);
				string[] f = line.Substring(tab + 1).Split(',');
				int pos = text.IndexOf(surface, at, StringComparison.Ordinal);
				if (pos < 0)
					continue;
				Word w = new Word { Pos = pos, Len = surface.Length, Read = f.Length > 7 ? f[7] : surface };
				w.Read = Hiragana(w.Read == "*" ? surface : w.Read);
				int part = Array.IndexOf(new[] { "名詞", "形容詞", "副詞", "連体詞", "接続詞", "感動詞", "接頭詞", "記号" }, f[0]);
				w.Part = part < 0 ? MsIme.PartOfSpeechJapan.Undefined : new[] {
					MsIme.PartOfSpeechJapan.MeishiFutsu, MsIme.PartOfSpeechJapan.Keiyou, MsIme.PartOfSpeechJapan.Fukushi,
					MsIme.PartOfSpeechJapan.Rentaishi, MsIme.PartOfSpeechJapan.Setuzokushi, MsIme.PartOfSpeechJapan.Kandoushi,
					MsIme.PartOfSpeechJapan.Settou, MsIme.PartOfSpeechJapan.Kigou }[part];
				words.Add(w);
				at = pos + surface.Length;
			}
			return words;
		}

		static string Hiragana(string s)
		{
			char[] c = s.ToCharArray();
			for (int i = 0; i < c.Length; i++)
				if (c[i] >= '\u30A1' && c[i] <= '\u30F6')
					c[i] = (char)(c[i] - 0x60);
			return new string(c);
		}

		static string Utf8(IntPtr p)
		{
			if (p == IntPtr.Zero)
				throw new COMException("MeCab failed");
			int n = 0;
			while (Marshal.ReadByte(p, n) != 0)
				n++;
			byte[] b = new byte[n];
			Marshal.Copy(p, b, 0, n);
			return Encoding.UTF8.GetString(b);
		}
	}
}
