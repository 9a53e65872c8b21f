using System;
using System.Text.RegularExpressions;

namespace Solveto.Net {
	/// <summary>
	/// Matches the "Visited: user@" prefix of a history cache entry's source name, so that
	/// Replace(name, "") leaves the plain URL.
	/// </summary>
	public class RegexUrlEntryToUrl : Regex {
		public RegexUrlEntryToUrl() : base(@"^[A-Za-z]+:\s*[^@/]*@", RegexOptions.Compiled) {
		}
	}
}
