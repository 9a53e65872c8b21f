/*
 * Parses an RFC 822 style mail date into a DateTime. The strict full form is tried first.
 * Otherwise a regex locates the parts, named time zones are rewritten as numeric offsets, and a
 * ParseExact format is built that matches only the parts present.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Solveto.Web.Mail {
	public class DateTimeRfc822 {
		public static DateTime Parse(string value) {
			DateTimeFormatInfo f = DateTimeFormatInfo.InvariantInfo;
			DateTimeStyles s = DateTimeStyles.None;
			try {
				return DateTime.ParseExact(value, "ddd, dd MMM yyyy HH:mm:ss zzz", f, s);
			} catch (FormatException err) {
				err.GetType();
			}

			Match m;
			StringBuilder sb;
			Group zg;
			string zv;
			int zi;

			m = RegexDateTimeRfc822.Match(value);
			if (!m.Success) {
				throw new FormatException();
			}
			sb = new StringBuilder();
			if (m.Groups["dow"].Success) {
				sb.Append("ddd, ");
			}
			sb.Append("d MMM ");
			// The format follows the input's shape: a two-digit year gives yy, a missing day of
			// week drops the ddd part, and missing seconds give HH:mm.
			sb.Append(m.Groups["y"].Length == 2 ? "yy" : "yyyy");
			sb.Append(m.Groups["s"].Success ? " HH:mm:ss" : " HH:mm");
			zg = m.Groups["z"];
			if (zg.Success) {
				zv = zg.Value;
				zi = zg.Index;
				// A comment after the zone, such as "+0900 (JST)", is cut off.
				value = value.Substring(0, zi + zv.Length);
				// A zone made of letters is swapped for its numeric offset so that the zzz format
				// can read it; a name not in this list is left as it is.
				if (char.IsLetter(zv[0])) {
					switch (zv) {
					case "UT":
					case "GMT":
					case "Z":
						value = value.Substring(0, zi) + "+0000";
						break;
					case "EST":
						value = value.Substring(0, zi) + "-0500";
						break;
					case "EDT":
						value = value.Substring(0, zi) + "-0400";
						break;
					case "CST":
						value = value.Substring(0, zi) + "-0600";
						break;
					case "CDT":
						value = value.Substring(0, zi) + "-0500";
						break;
					case "MST":
						value = value.Substring(0, zi) + "-0700";
						break;
					case "MDT":
						value = value.Substring(0, zi) + "-0600";
						break;
					case "PST":
						value = value.Substring(0, zi) + "-0800";
						break;
					case "PDT":
						value = value.Substring(0, zi) + "-0700";
						break;
					case "A":
						value = value.Substring(0, zi) + "-0100";
						break;
					case "M":
						value = value.Substring(0, zi) + "-1200";
						break;
					case "N":
						value = value.Substring(0, zi) + "+0100";
						break;
					case "Y":
						value = value.Substring(0, zi) + "+1200";
						break;
					}
				}
				sb.Append(" zzz");
			}
			// Without a zone group no zzz is added, so the text is parsed with no offset and the
			// result's Kind is left unspecified.
			return DateTime.ParseExact(value, sb.ToString(), f, s);
		}
		/// <summary>
		/// Seconds are optional in the pattern, and the built format asks for ":ss" only when they
		/// are present.
		/// </summary>
		static Regex RegexDateTimeRfc822 = new Regex(@"\s*(?<dow>[a-z]{3}\s*,\s*)?(?<d>\d{1,2})\s+(?<M>[a-z]{3})\s+(?<y>\d{2,4})\s+(?<h>\d{2}):(?<M>\d{2})(:(?<s>\d{2}))?(\s+(?<z>[+-]\d{4}|[a-z]{1,3}))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	}
}
