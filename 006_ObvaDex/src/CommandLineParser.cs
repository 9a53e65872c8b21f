/*
 * Splits command-line tokens into single-character options and plain arguments. A config string
 * defines the options: each character is one option, and a following ':' makes it take a string
 * value. Configure fills a type table, Reset loads the tokens, and each Read moves one option or
 * argument forward. Read records each option's value in a second table, which GetOptionArgument,
 * HasOption and GetString query. ReadToEnd loops Read and collects the plain arguments. Token 0 is
 * never read because Read advances before it looks, so Option, Argument and OptionArgument are
 * valid only after a Read that returned true.
 */
namespace ObvaDex
{
	using System;

	/// <summary>
	/// コマンドラインのオプション分け
	/// </summary>
	/// <example>
	/// <code>
	/// using System;
	/// using System.Collections;
	/// using ObvaDex;
	/// 
	/// class Class1 {
	/// 	static int Main(string[] args) {
	/// 		try {
	/// 			string optionsConfig = "abc:vxy?";
	/// 			CommandLineParser parser = new CommandLineParser(optionsConfig, true);
	/// 
	/// 			Console.Out.Write("option string=\"");
	/// 			string checkOptions = CommandLineParser.Current.GetString('?', "abcvxy?");
	/// 			foreach (char option in checkOptions) {
	/// 				if (CommandLineParser.Current.HasOption(option)) {
	/// 					Console.Out.Write(option);
	/// 				}
	/// 			}
	/// 			Console.Out.WriteLine("\"");
	/// 
	/// 			string optionC = CommandLineParser.Current.GetString('c', "DefaultValue");
	/// 			Console.Out.WriteLine("option -c : {0}", optionC);
	/// 			return 0;
	/// 		}
	/// 		catch (CommandLineParser.InvalidOptionException e) {
	/// 			Console.Error.WriteLine(e.Message);
	/// 			Console.ReadLine();
	/// 			return 1;
	/// 		}
	/// 	}
	/// }
	/// </code>
	/// </example>
	public class CommandLineParser {
		/// <summary>
		/// Size of both per-character tables; an option character must be below 127 to index them.
		/// </summary>
		private const int MaxOptionChars = 127;
		private string[] _args;
		/// <summary>
		/// _iarg is the current token index and starts at 0, so the first Read lands on token 1.
		/// _ich is the position inside an option token, and 0 means the token is a plain argument.
		/// </summary>
		private int _iarg;
		private int _ich;
		/// <summary>
		/// Indexed by option character: null until the option is seen, then true for a flag or the
		/// value string; a repeated option keeps its last value.
		/// </summary>
		private object[] _optionArguments;
		private string[] _arguments;
		private static System.Text.RegularExpressions.Regex ReCommandLine;

		/// <summary>
		/// 最後に生成したインスタンスを保持する静的プロパティ。
		/// </summary>
		public static CommandLineParser Current;

		/// <summary>
		/// CommandLineParser.Read() 中に、設定されていないオプション文字が入力された場合に生成される例外。
		/// </summary>
		public class InvalidOptionException : Exception {
			public readonly char Option;
			public InvalidOptionException(char option, string message) : base(message){
				this.Option = option;
			}
			public InvalidOptionException(char option) : this(option, string.Format("Invalid option -{0}", option)) {
			}
		}

		/// <summary>
		/// Indexed by option character: typeof(bool) for a flag, typeof(string) for an option with
		/// a value, null for characters not configured.
		/// </summary>
		private System.Type[] _optionTypes = new System.Type[MaxOptionChars]; 
		public CommandLineParser(string optionsConfig, bool fReadToEnd) {
			CommandLineParser.Current = this;

			Configure(optionsConfig);
			Reset(System.Environment.GetCommandLineArgs());

			if (fReadToEnd) {
				ReadToEnd();
			}
		}
		/// <summary>
		/// Shares the other parser's type table (the same array) and parses a given string instead
		/// of the process arguments; Current is not changed.
		/// </summary>
		public CommandLineParser(CommandLineParser parser, string commandLine, bool fReadToEnd) {
			_optionTypes = parser._optionTypes;
			Reset(SplitCommandLine(commandLine));

			if (fReadToEnd) {
				ReadToEnd();
			}
		}
		/// <summary>
		/// For "abc:v" this sets a, b and v to bool and c to string; ++i consumes the ':' so it
		/// never becomes an option.
		/// </summary>
		private void Configure(string optionsConfig) {
			int end = optionsConfig.Length;
			for (int i = 0; i < end; i++) {
				char option = optionsConfig[i];
				System.Type optionType = typeof(bool);
				if (i < end - 1 && optionsConfig[i+1] == ':') {
					++i;
					optionType = typeof(string);
				}
				_optionTypes[option] = optionType;
			}
		}
		private void Reset(string[] args) {
			_args = args;
			_iarg = 0;
			_ich = 0;
			_optionArguments = new object[MaxOptionChars];
			_arguments = null;
		}
		/// <summary>
		/// Tokens are the captures of the Arg group of a RegexCommandLine, built once into the
		/// static field; no match gives an empty array.
		/// </summary>
		public static string[] SplitCommandLine(string commandLine) {
			System.Collections.ArrayList _args = new System.Collections.ArrayList();
			if (ReCommandLine == null) {
				ReCommandLine = new RegexCommandLine();
			}
			System.Text.RegularExpressions.Match m = ReCommandLine.Match(commandLine);
			if (m.Success) {
				System.Text.RegularExpressions.Group g = m.Groups["Arg"];
				foreach (System.Text.RegularExpressions.Capture cap in g.Captures) {
					_args.Add(cap.Value);
				}
			}
			return (string[])_args.ToArray(typeof(string));
		}

		public void AppendArguments(string commandLine, bool fReadToEnd) {
			string[] args = SplitCommandLine(commandLine);
			// When tokens are already loaded, the first split token is dropped, as Read never
			// reads token 0.
			int startIndex = _args == null || _args.Length <= 0 ? 0 : 1;
			AppendArguments(args, startIndex, fReadToEnd);
		}
		public void AppendArguments(string[] args, int startIndex, bool fReadToEnd) {
			int oldArgCount = _args.Length;
			int newArgCount = args.Length - startIndex;
			string[] new_args = new string[oldArgCount + newArgCount];
			_args.CopyTo( new_args, 0);
			System.Array.Copy(args, startIndex, new_args, oldArgCount, newArgCount);

			_args = new_args;
			// Read to the end, the index is past the old last argument: step back onto it, so the
			// next Read moves to the first appended one.
			if (oldArgCount > 0 && _iarg >= oldArgCount) {
				// With 3 old tokens and _iarg at 3, _iarg becomes 2, and Read's increment lands on
				// index 3, the first appended token.
				_iarg = oldArgCount - 1;
				_ich = 0;
			}

			if (fReadToEnd) {
				ReadToEnd();
			}
		}
		/// <summary>
		/// When the current token is an option, Read first moves past it. In a cluster such as -ab,
		/// the next flag comes from the same token.
		/// </summary>
		public bool Read() {
			if (_iarg >= _args.Length) {
				return false;
			}
			if (_ich > 0) {
				System.Type optionType = this.OptionType;
				_ich++;
				bool fNext = _ich < _args[_iarg].Length;
				if (optionType == typeof(bool)) {
					if (fNext) {
						char next = this.Option;
						// Each clustered flag is checked as it is reached, so an unknown one
						// throws at that character.
						if (next >= MaxOptionChars || _optionTypes[next] == null) {
							throw new InvalidOptionException(next);
						}
						_optionArguments[next] = this.OptionArgument;
						return true;
					}
				}
				else if (!fNext) {
					// For "-c foo" the value was the next token, so fNext is false and this
					// increment plus the one below skip "foo". For "-cfoo" only the one below
					// runs.
					_iarg++;
				}
			}

			_iarg++;
			if (_iarg >= _args.Length) {
				return false;
			}

			string _arg = _args[_iarg];
			// A lone "-" is an argument, not an option.
			if (_arg.Length > 1 && _arg[0] == '-') {
				_ich = 1;
				char option = this.Option;
				if (option != '\0') {
					if (option < '\0' || option >= MaxOptionChars || _optionTypes[option] == null) {
						throw new InvalidOptionException(option);
					}
					
					// Reading OptionArgument throws InvalidOptionException when a string option is
					// the last token and has no value.
					_optionArguments[option] = this.OptionArgument;
				}
			}
			else {
				_ich = 0;
			}
			return true;
		}
		/// <summary>
		/// 現在指定しているオプション。
		/// もしオプション以外のものを指しているときには \0 を返す。
		/// </summary>
		public char Option {
			get {
				this.CheckRange();
				if (0 == _ich) {
					return '\0';
				}
				string arg = _args[_iarg];
				return arg[_ich];
			}
		}
		private void CheckRange() {
			if (_iarg == 0) {
				throw new InvalidOperationException("Must call CommandLineParser.Read() first" );
			}
			if (_iarg >= _args.Length) {
				throw new InvalidOperationException("No more arguments" );
			}
		}

		/// <summary>
		/// 現在指定しているオプションの引数のタイプ。
		/// </summary>
		public Type OptionType {
			get {
				char option = this.Option;
				if (option == '\0') {
					throw new InvalidOperationException("No option is available at this time");
				}
				return _optionTypes [option];
			}
		}
		/// <summary>
		/// 現在指定しているオプションの引数。
		/// </summary>
		public object OptionArgument {
			get {
				Type arg_type = this.OptionType;
				if (arg_type == typeof(bool)) {
					return true;
				}
				// The value is the rest of the token after the option character, or the whole next
				// token when nothing follows: -cfoo and -c foo both give "foo".
				int start = _ich + 1;
				string _arg = _args[_iarg];
				if (_arg.Length <= start) {
					if (_iarg + 1 >= _args.Length) {
						throw new InvalidOptionException(this.Option, string.Format("Option -{0} needs a value", this.Option));
					}
					_arg = _args[_iarg + 1];
				}
				else {
					_arg = _arg.Substring(start);
				}
				return _arg;
			}
		}

		/// <summary>
		/// オプション指定なしに指定した引数
		/// </summary>
		public string Argument {
			get {
				this.CheckRange();
				if (_ich > 0) {
					return null;
				}
				return _args[_iarg];
			}
		}

		[ System.Runtime.InteropServices.DllImport("Kernel32", EntryPoint="GetLongPathName") ]
		extern private static int GetLongPathName(string shortPath, System.Text.StringBuilder longPath, int cchBuffer);
		/// <summary>
		/// Calls Win32 GetLongPathName with a 1025-character buffer; a return of 0 means failure
		/// and the input path is returned unchanged.
		/// </summary>
		static public string GetLongPathName(string path) {
			System.Text.StringBuilder longPath = new System.Text.StringBuilder(1024 + 1); // MAX_PATH = 260
			if (0 == GetLongPathName(path, longPath, 1024 + 1)) {
				return path;
			}
			return longPath.ToString();
		}

		/// <summary>
		/// 指定したオプションの引数を返す。入力されていなければ null を返す。
		/// </summary>
		/// <param name="option">指定するオプションの文字。</param>
		public object GetOptionArgument(char option) {
			if (option <= '\0' || option >= MaxOptionChars) {
				throw new System.ArgumentException("Invalid option character to check");
			}
			return _optionArguments[option];
		}
		/// <summary>
		/// 指定したオプションが入力されていたか。
		/// </summary>
		/// <param name="option">指定するオプションの文字。</param>
		/// <remarks>
		/// 使うときには ReadToEnd() メソッドを先に読んでおく。
		/// </remarks>
		public bool HasOption(char option) {
			return null != GetOptionArgument(option);
		}
		/// <summary>
		/// オプション以外の指定の1つ1つがString型で
		/// 配列にしたものを使って終了までオプションをパースしてしまう。
		/// </summary>
		public void ReadToEnd() {
			// Arguments from earlier ReadToEnd calls are kept and new ones added after them, so
			// reading again after AppendArguments extends the list.
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			if (_arguments != null) {
				result.AddRange(_arguments);
			}
			while (Read()) {
				if (Option == '\0') {
					result.Add(Argument);
				}
			}
			_arguments = (string[])result.ToArray(typeof(string));
		}
		/// <summary>
		/// オプション以外で指定した引数
		/// 使うにはあらかじめReadToEnd()しておく
		/// </summary>
		public string[] Arguments {
			get {
				if (_arguments == null) {
					throw new System.InvalidOperationException("Must call CommandLineParser.ReadToEnd() to get Arguments");
				}
				return _arguments;
			}
		}

		/// <summary>
		/// -Xxxx str  形式の文字列型のオプションの値を得る
		/// </summary>
		/// <param name="option">オプション名</param>
		/// <param name="defaultValue">設定していないときのデフォルト値</param>
		public string GetString(char option, string defaultValue) {
			// Flag options and characters not in the config fail this check and throw.
			if (_optionTypes[option] != typeof(string)) {
				throw new System.InvalidOperationException(string.Format("Option {0} is not configured properly", option));
			}
			object o = _optionArguments[option];
			if (o == null) {
				return defaultValue;
			}
			else {
				return (string)o;
			}
		}
		public string GetString(char option) {
			return GetString(option, null);
		}
	}
}
