namespace ObvaDex {
	using System.Text.RegularExpressions;

	/// <summary>
	/// Splits a command line: group "Arg" holds one capture per argument; an argument in double
	/// quotes may hold blanks and is captured without its quotes.
	/// </summary>
	public class RegexCommandLine : Regex {
		public RegexCommandLine()
			: base(@"^(?:\s*(?:""(?<Arg>[^""]*)""?|(?<Arg>[^\s""]+)))*\s*$", RegexOptions.ExplicitCapture) {
		}
	}
}
