using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Solveto.Xml {
	/// <summary>
	/// The whole input with the common errors of hand-made XML (feeds) repaired: text before the
	/// first '&lt;', control characters, a bare '&amp;' and HTML entities that XML does not define.
	/// </summary>
	public class XmlAutoCorrectStream : MemoryStream {
		private static readonly Regex RegexAmpersand = new Regex(@"&(?!#[0-9]+;|#x[0-9A-Fa-f]+;)([A-Za-z][A-Za-z0-9]*;)?");
		private static readonly Regex RegexControl = new Regex(@"[\x00-\x08\x0B\x0C\x0E-\x1F]");

		public XmlAutoCorrectStream(Stream input) : base(Correct(input), false) {
		}

		private static byte[] Correct(Stream input) {
			MemoryStream mem = new MemoryStream();
			byte[] buffer = new byte[64 * 1024];
			int count;
			while((count = input.Read(buffer, 0, buffer.Length)) > 0) {
				mem.Write(buffer, 0, count);
			}
			// Latin-1 keeps every byte as one char, so multi-byte characters pass through unchanged.
			Encoding latin1 = Encoding.GetEncoding(28591);
			string xml = latin1.GetString(mem.ToArray());
			int start = xml.IndexOf('<');
			if(start > 0 && !xml.StartsWith("\xEF\xBB\xBF<")) {
				xml = xml.Substring(start);
			}
			xml = RegexControl.Replace(xml, "");
			xml = RegexAmpersand.Replace(xml, new MatchEvaluator(CorrectEntity));
			return latin1.GetBytes(xml);
		}

		private static string CorrectEntity(Match m) {
			string name = m.Groups[1].Value.TrimEnd(';');
			if(name == "") return "&amp;";
			switch(name) {
				case "amp": case "lt": case "gt": case "quot": case "apos":
					return m.Value;
			}
			int code;
			if(HtmlEntity.EntityValue.TryGetValue(name, out code)) return "&#" + code + ";";
			return "&amp;" + m.Groups[1].Value;
		}
	}
}
