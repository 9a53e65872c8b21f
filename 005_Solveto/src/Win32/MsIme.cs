/*
 * Resolves and creates a Japanese IME COM object and declares the interop enums and structures its
 * conversion results are read through. GetComType looks the COM type up once by ProgID under a
 * lock and caches it, and CreateInstance activates a new object from it. A native result pointer
 * is copied with MORRSLT.FromPointer. GetWDD then walks its segment array, and
 * GetIndexFromReadingToInput builds a map from reading positions to input positions. The Get*Text
 * methods of WDD use that map to slice the input, reading and output strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Solveto.Win32
{
	// MSIME.Japan
	/// <summary>
	/// Microsoft 日本語IMEコンポーネントプログラミングに関しては
	/// MSDN 日本語情報新館 Microsoft Office サイト内の以下のページを参照してください。<br/>
	/// http://msdn.microsoft.com/library/default.asp?url=/library/ja/ime98/htm/dmecomprogimeupdate.asp<br/>
	/// なお、文字列のエンコーディングは Unicode(UTF-16) です。アプリケーションへの名前空間の組み込みは以下の通りです。<br/>
	/// using mshime = Solveto.Win32.MsIme ;
	/// </summary>
	internal class MsIme
	{
		public const string MsImeJapanProgId = @"MSIME.Japan";
		public const string MsImeJapan6ProgId = @"MSIME.Japan.6";
		public const string MsImeJapan8ProgId = @"MSIME.Japan.8";
		public const string MsImeJapan9ProgId = @"MSIME.Japan.9";
		public const string MsImeJapanGuid = @"AF9EE286-8CD3-445E-8842-433E5C460775";

		/// <summary>
		/// Cached type; if the ProgID is not registered it stays null, so every later call repeats
		/// the lookup under the lock instead of caching the failure.
		/// </summary>
		private static Type _type;
		
		private static Type GetComType()
		{
			if (_type != null) 
			{
				return _type;
			}
			
			lock (typeof(MsIme))
			{
				// Checked again inside the lock because another thread may have resolved the type
				// while this one waited.
				if (_type != null) 
				{ 
					return _type;
				}

				// Returns null when MSIME.Japan is not registered on the machine; a runtime without
				// COM activation (Mono) gets the MeCab-based stand-in instead.
				try
				{
					_type = Type.GetTypeFromProgID(MsImeJapanProgId);
				}
				catch (NotImplementedException)
				{
					_type = typeof(MsImeJapan);
				}
			}

			return _type;
		}

		/// <summary>
		/// Each call activates a fresh object and only the Type is cached; NotSupportedException
		/// means the ProgID lookup returned no type.
		/// </summary>
		public static object CreateInstance() 
		{
			Type type = GetComType();
			if (type == null) 
			{
				throw new NotSupportedException();
			}
			return Activator.CreateInstance(type);
		}

		#region 定数

		/// <summary>
		/// Not a flags enum: ReverseConvert equals Convert | ReConvert numerically, so compare
		/// values for equality; all three sit in bits 16–17, which no Mode member uses.
		/// </summary>
		internal enum Request 
		{
			Convert = 0x10000,
			ReConvert = 0x20000,
			ReverseConvert = 0x30000
		};
		/// <summary>
		/// HiraganaOut and None are both zero, so neither can be tested with &amp;: (m &amp;
		/// Mode.HiraganaOut) is zero for every m.
		/// </summary>
		[Flags]
		internal enum Mode 
		{
			/// <summary>
			/// これ以外のコンバートモードは無効
			/// </summary>
			None = 0x00000000,

			/// <summary>
			/// モノルビ
			/// </summary>
			MonoRuby = 0x00000002,

			/// <summary>
			/// 枝刈りをしない
			/// </summary>
			NoPruning = 0x00000004,	

			/// <summary>
			/// カタカナを出力
			/// </summary>
			KatakanaOut = 0x00000008,

			/// <summary>
			/// ひらがなを出力
			/// </summary>
			HiraganaOut = 0x00000000,

			/// <summary>
			/// 半角文字を出力
			/// </summary>
			HalfWidthOut = 0x00000010,

			/// <summary>
			/// 全角文字を出力
			/// </summary>
			FullWidthOut = 0x00000020,

			/// <summary>
			/// プレコンバート
			/// </summary>
			PreConvert = 0x00000200,

			/// <summary>
			/// 部首変換モード
			/// </summary>
			Radical = 0x00000400,

			/// <summary>
			/// 未知語モード
			/// </summary>
			UnknownReading = 0x00000800,

			/// <summary>
			/// 同一候補表示
			/// </summary>
			MergeSameCandidate = 0x00001000,

			/// <summary>
			/// ローマ字ではなく目で見て操作する入力
			/// </summary>
			Roman = 0x00002000,

			/// <summary>
			/// 1 位優先変換
			/// </summary>
			BestFirst = 0x00004000,

			/// <summary>
			/// 逆変換用乱字・遊戯語辞書を利用
			/// </summary>
			UseNoRevWords = ( 1 << 15 ),

			/// <summary>
			/// プロパティと一致
			/// </summary>
			NoneMode = ( 0x01 << 24 ), 
			/// <summary>
			/// PlauralClauseMode through ConversationMode each put a single bit in the range 24–29,
			/// e.g. 0x04 &lt;&lt; 24 = 0x04000000, above the option bits 1–15.
			/// </summary>
			PlauralClauseMode = ( 0x02 << 24 ), 
			SingleConvertMode = ( 0x04 << 24 ), 
			AutomaticMode = ( 0x08 << 24 ), 
			PhrasePredictMode = ( 0x10 << 24 ), 
			ConversationMode = ( 0x20 << 24 ), 
			NameMode = ( 0x10 << 24 ),

			/// <summary>
			/// 不可視文字の削除
			/// </summary>
			RemoveInvisibleChar = ( 1 << 30 )
		}

		/// <summary>
		/// Mixes small positive failure codes 48–51 with S_OK and S_FALSE, so a sign test alone
		/// misses those failures; SCRIPT_E_OVERFLOW aliases 51, so ToString on 51 may print either
		/// name.
		/// </summary>
		internal enum HRESULT 
		{
			/// <summary>
			/// 候補なしエラー
			/// </summary>
			E_NOCAND = 48,
			
			/// <summary>
			/// バッファ不足エラー
			/// </summary>
			E_NOTENOUGH_BUFFER = 49,

			/// <summary>
			/// WDD 不足エラー
			/// </summary>
			E_NOTENOUGH_WDD = 50,

			/// <summary>
			/// 入力文字列過大エラー
			/// </summary>
			E_LARGEINPUT = 51,

			S_OK = 0,
			S_FALSE = 1,
			/// <summary>
			/// unchecked is required because 0x8007007A exceeds int.MaxValue; the cast yields a
			/// negative int with the same bit pattern.
			/// </summary>
			E_NOT_SUFFICIENT_BUFFER = unchecked((int)0x8007007A),

			/// <summary>
			/// 入力文字列過大 (E_LARGEINPUT と同じ条件)
			/// </summary>
			SCRIPT_E_OVERFLOW = E_LARGEINPUT
		}

		/// <summary>
		/// The short backing keeps nPos two bytes wide in the layout of WDD. Values run in blocks
		/// of hundreds with gaps (401 and 829–830 have no member), and a value read from native
		/// memory converts without error even when undefined, so use Enum.IsDefined to check it.
		/// </summary>
		public enum PartOfSpeechJapan : short 
		{
			MeishiFutsu = 100,
			MeishiSahen = 101, 
			MeishiZahen = 102,
			MeishiKeiyoudoushi = 103, 
			HukuuuMeishi = 104,
			MeisaKeidou = 105, 
			Jinmei = 106, 
			JinmeiSei = 107, 
			JinmeiMei = 108, 
			Chimei = 109,
			ChimeiKuni = 110, 
			ChimeiKen = 111, 
			ChimeiGun = 112, 
			ChimeiKu = 113, 
			ChimeiShi = 114, 
			ChimeiMachi = 115, 
			ChimeiMura = 116, 
			ChimeiEki = 117, 
			Sonota = 118, 
			Shamei = 119, 
			Soshiki = 120, 
			Kenchiku = 121, 
			Buppin = 122, 
			Daimeishi = 123, 
			DaimeishiNinshou = 124, 
			DaimeishiShiji = 125,
			Kazu = 126, 
			KazuSuryou = 127, 
			KazuSushi = 128,

			Undefined = 0,

			Katsuyou5danAwa = 200, 
			Katsuyou5danKa = 201, 
			Katsuyou5danGa = 202, 
			Katsuyou5danSa = 203,
			Katsuyou5danTa = 204, 
			Katsuyou5danNa = 205, 
			Katsuyou5danBa = 206, 
			Katsuyou5danMa = 207,
			Katsuyou5danRa = 208, 
			Katsuyou5danAwauon = 209, 
			Katsuyou5danKasokuon = 210,
			Katsuyou5danRahen = 211, 
			Katsuyou4danHa = 212, 
			Katsuyou1dan = 213,
			TokushuKahen = 214, 
			TokushuSahenSuru = 215, 
			TokushuSahen = 216,
			TokushuZahen = 217, 
			TokushuHahen = 218, 
			KuruKi = 219, 
			KuruKita = 220, 
			KuruKitara = 221,
			KuruKitari = 222, 
			KuruKitarou = 223, 
			KuruKite = 224, 
			KuruKureba = 225, 
			KuruKo = 226,
			KuruKoi = 227, 
			KuruKoyou = 228, 
			SuruSa = 229, 
			SuruSi = 230, 
			SuruSita = 231, 
			SuruSitara = 232,
			SuruSitari = 233, 
			SuruSitarou = 234, 
			SuruSite = 235, 
			SuruSiyou = 236, 
			SuruSureba = 237,
			SuruSe = 238, 
			SuruSeyo = 239, 
			Keiyou = 300, 
			KeiyouGaru = 301,
			KeiyouGe = 302, 
			KeiyouMe = 303, 
			KeiyouYuu = 304, 
			KeiyouU = 305, 
			Keidou = 400,
			KeidouTaru = 402, 
			KeidouGaru = 403, 
			Fukushi = 500, 
			FukushiSahen = 501,
			FukushiNi = 502, 
			FukushiNano = 503, 
			FukushiDa = 504,
			FukushiTo = 505, 
			FukushiTosuru = 506,
			Rentaishi = 600, 
			RentaishiShiji = 601,
			Setuzokushi = 650, 
			Kandoushi = 670, 
			Settou = 700,
			SettouKazu = 701, 
			SettouSai = 702, 
			SettouFuku = 703, 
			SettouMi = 704,
			SettouDaishou = 705, 
			SettouKoutei = 706, 
			SettouChoutan = 707, 
			SettouShinkyuu = 708,
			SettouJinmei = 709, 
			SettouChimei = 710, 
			SettouSonota = 711, 
			SettouJosushi = 712,
			SettouTeineiO = 713, 
			SettouTeineiGo = 714, 
			SettouTeineiOn = 715, 
			Setsubi = 800,
			SetsubiTeki = 801, 
			SetsubiSei = 802, 
			SetsubiKa = 803, 
			SetsubiChu = 804,
			SetsubiFu = 805, 
			SetsubiRyu = 806, 
			SetsubiYou = 807, 
			SetsubiKata = 808,
			SetsubiMeishiRendaku = 809, 
			SetsubiJinmei = 810, 
			SetsubiChimei = 811, 
			SetsubiKuni = 812,
			SetsubiKen = 813, 
			SetsubiGun = 814, 
			SetsubiKu = 815, 
			SetsubiShi = 816,
			SetsubiMachi = 817, 
			SetsubiChou = 818, 
			SetsubiMura = 819, 
			SetsubiSon = 820,
			SetsubiEki = 821, 
			SetsubiSonota = 822, 
			SetsubiShamei = 823, 
			SetsubiSoshiki = 824,
			SetsubiKenchiku = 825, 
			RenyouSetsubi = 826, 
			SetsubiJosushi = 827,
			SetsubiJosushiPlus = 828, 
			SetsubiTeinei = 831, 
			SetsubiSan = 832, 
			SetsubiKun = 833,
			SetsubiSama = 834, 
			SetsubiDono = 835, 
			SetsubiFukusuu = 836, 
			SetsubiTachi = 837,
			SetsubiRa = 838, 
			TanKanji = 900, 
			KanKanjiKao = 901, 
			Kanyouku = 902,
			Dokuritsugo = 903, 
			Futeigo = 904, 
			Kigou = 905, 
			Eiji = 906, 
			Kuten = 907, 
			Touten = 908,
			Kanji = 909, 
			OpenBrace = 910, 
			CloseBrace = 911, 
			Yokusei = 912
		}

		/// <summary>
		/// Pack=2 lets each pointer follow a ushort count at a 2-byte boundary with no padding, so
		/// field order and types must match the native record exactly or every later field is read
		/// from the wrong offset. PtrToStructure copies the two LPWStr fields up to their first
		/// null char, independent of cchOutput and cchRead.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		internal struct MORRSLT
		{
			public uint dwSize;
			[MarshalAs(UnmanagedType.LPWStr)] public string pwchOutput;
			public ushort cchOutput;
			[MarshalAs(UnmanagedType.LPWStr)] public string pwchRead;
			public ushort cchRead;
			public IntPtr pchInputPos;
			public IntPtr pchOutputIdxWDD;
			public IntPtr pchReadIdxWDD;
			public IntPtr paMonoRubyPos;
			public IntPtr pWDD;
			public int cWDD;
			public IntPtr pPrivate;

			/// <summary>
			/// Copies the record, but the IntPtr fields still point into native memory, so GetWDD
			/// and GetIndexFromReadingToInput only work while that memory has not been released.
			/// </summary>
			public static MORRSLT FromPointer(IntPtr resultPtr)
			{
				return (MORRSLT)Marshal.PtrToStructure(resultPtr, typeof(MORRSLT));
			}
			
			/// <summary>
			/// Reads cWDD records back to back; a count of zero gives an empty array without
			/// touching pWDD, and a negative count makes the array allocation throw.
			/// </summary>
			public WDD[] GetWDD()
			{
				int count = cWDD;
				WDD[] wdds = new WDD[count];
				IntPtr ptr = pWDD;
				// With Pack=2 a WDD holds 8 bytes of shorts, an int of 4, nPos 2 and Flags 2, then
				// the pointer at offset 16: 20 bytes in a 32-bit process, 24 in a 64-bit one.
				int structSize = Marshal.SizeOf(typeof(WDD));
				for(int i = 0; i < count; i++)
				{
					wdds[i] = (WDD)Marshal.PtrToStructure(ptr, typeof(WDD));
					ptr = new IntPtr(ptr.ToInt64() + structSize);
				}
				return wdds;
			}

			/// <summary>
			/// The count comes from pwchRead.Length, with one 16-bit entry per reading char at byte
			/// offset i*2 (0, 2, 4 for three chars); entry i is the input index of reading char i,
			/// and ReadInt16 sign-extends, so an entry above 32767 comes back negative.
			/// </summary>
			public int[] GetIndexFromReadingToInput()
			{
				int len = this.pwchRead.Length;
				int[] readingToInput = new int[len];
				for (int i = 0; i < len; i++) 
				{
					readingToInput[i] = Marshal.ReadInt16(this.pchInputPos, i * 2);
				}

				return readingToInput;
			}
		}
				
		// wDispPos の指すディスプレイ文字列内での位置から始まる cchDisp 文字の
		// ディスプレイ文字列に、tagVBIFCWDD.wReadPos の指す付属文字列内の位置から
		// 始まる cchRead 文字分の付属文字列が対応します。
		[StructLayout(LayoutKind.Sequential, Pack=2)]
		internal struct WDD
		{
			/// <summary>
			/// ディスプレイ文字列での位置、単位は WCHAR
			/// </summary>
			public short wDispPos;
			
			/// <summary>
			/// 付属文字列での位置、単位は WCHAR
			/// </summary>
			public short wReadPos;

			/// <summary>
			/// ディスプレイ文字列での文字列長、単位は WCHAR
			/// </summary>
			public short cchDisp;

			/// <summary>
			/// 付属文字列での文字列長、単位は WCHAR
			/// </summary>
			public short cchRead;

			/// <summary>
			/// リザーブ
			/// </summary>
			public int nReserve;

			/// <summary>
			/// 変換文節の品詞情報
			/// </summary>
			public PartOfSpeechJapan nPos;

			/// <summary>
			/// WDDFlags is ushort, so this field is 2 bytes wide and pReserved starts at offset 16.
			/// </summary>
			public WDDFlags Flags;

			/// <summary>
			/// 内部でリザーブ
			/// </summary>
			public IntPtr pReserved;

			/// <summary>
			/// Maps the reading span from wReadPos of length cchRead to input text. Example: map
			/// {0,1,1,2,3}, wReadPos 1, cchRead 2: start = map[1] = 1, and end index 3 is inside
			/// the map, so inputEnd = map[3] = 2, giving Substring(1, 1). When the span reaches the
			/// end of the map, the rest of text from start is returned.
			/// </summary>
			public string GetInputText(string text, int[] readingToInput) 
			{
				int readingStart = readingToInput[this.wReadPos];
				int readingEnd = this.wReadPos + this.cchRead;
				if (readingEnd >= readingToInput.Length) 
				{
					return text.Substring(readingStart);
				}
				else 
				{
					int inputEnd = readingToInput[readingEnd];
					return text.Substring(readingStart, inputEnd - readingStart);
				}
			}

			/// <summary>
			/// text must be the output string that wDispPos indexes; out-of-range positions make
			/// Substring throw ArgumentOutOfRangeException.
			/// </summary>
			public string GetResultText(string text) 
			{
				return text.Substring(this.wDispPos, this.cchDisp);
			}

			public string GetReadingText(string text) 
			{
				return text.Substring(this.wReadPos, this.cchRead);
			}
		};

		/// <summary>
		/// WDD の Flags パラメータ
		/// </summary>
		[Flags]
		public enum WDDFlags : ushort
		{	
			/// <summary>
			/// フレーズ(複数文節からなる文章読みの場合に立つ)
			/// </summary>
			Phrase = 0x0001,	

			/// <summary>
			/// 自動補正用替えごま(いを->を など)
			/// </summary>
			AutoCorrect = 0x0002,	

			/// <summary>
			/// 接頭語
			/// </summary>
			NumericPrefix = 0x0004,	

			/// <summary>
			/// ユーザによる辞書登録の語
			/// </summary>
			UserRegistered = 0x0008,	

			/// <summary>
			/// 以下のフラグはリザーブされています
			/// </summary>
			Unknown = 0x0010,  
			RecentUsed = 0x0020	
		}

		/// <summary>
		/// 品詞のフラグ
		/// </summary>
		[Flags]
		public enum PartOfSpeechFlags : ulong 
		{
			None = 0x00000000,		// 品詞が取得できない場合など

			Noun = 0x00000001,		// 名詞
			Verb = 0x00000002,		// 動詞
			Adjective = 0x00000004,	// 形容詞
			AdjectiveVerb = 0x00000008,		// 形容動詞
			AdVerb = 0x00000010,	// 副詞
			AdNoun = 0x00000020,	// 連体詞
			Conjunction = 0x00000040,	// 接続詞
			Interjection = 0x00000080,// 感動詞
			/// <summary>
			/// Independent is 0xff, the OR of the eight bits Noun through Interjection, so (f &amp;
			/// Independent) != 0 means any one of them is set.
			/// </summary>
			Independent =  0x000000ff,		// 上記までの自立語

			InflectionalSuffix = 0x00000100,	// 活用語尾
			Prefix = 0x00000200,	// 接頭語
			Suffix = 0x00000400,	// 接尾語
			Affix = ( Prefix | Suffix ),		// 接辞
			TanKanji = 0x00000800,	// 単漢字
			Idioms = 0x00001000,	// 慣用語
			Symbols = 0x00002000,	// 記号

			Particle = 0x00004000,	// 助詞
			AuxiliaryVerb = 0x00008000,// 助動詞
			SubVerb = 0x00010000,	// 補助動詞
			Dependent = 0x0001C000,	// 上記までの付属語

			/// <summary>
			/// All sets bits 0–16, which is exactly the OR of every single-bit member above.
			/// </summary>
			All = 0x0001ffff
		}
		#endregion

	}
}
