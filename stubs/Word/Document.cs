// Stand-in for Microsoft Word's Document (automation interface): paragraphs, table rows and inline pictures; reads a plain template, SaveAs writes RTF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Word
{
	// One character of a document; a picture is one character holding its shape.
	internal struct Ch
	{
		public char C;
		public InlineShape Shape;
		public Ch(char c, InlineShape shape) { C = c; Shape = shape; }
	}

	public interface _Document
	{
		void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
			ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
			ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter);
	}

	/// <summary>
	/// Paragraphs end with '\r' (the last one always stays), a table row is cells each ending with CellMark
	/// followed by RowMark, '\v' is a line break and PictureMark an inline picture.
	/// The plain template form: a UTF-8 text file, one paragraph a line; a line "|a|b|" is a table row of
	/// cells a and b; "^g" is a picture, "^l" a line break, "^t" a tab, "^^" a caret.
	/// </summary>
	public class Document : _Document
	{
		internal const char PictureMark = '\u0001', RowMark = '\u0002', CellMark = '\a';
		internal readonly List<Ch> Chars = new List<Ch>();
		internal readonly List<Range> Ranges = new List<Range>();
		readonly Application app;
		string fullName;
		bool readOnly;

		internal Document(Application app, string fullName, bool readOnly)
		{
			this.app = app;
			this.fullName = fullName;
			this.readOnly = readOnly;
			Chars.Add(new Ch('\r', null));
		}

		public Application Application { get { return app; } }

		internal void Load(string path)
		{
			Chars.Clear();
			foreach (string line in File.ReadAllLines(path)) {
				bool row = line.StartsWith("|");
				string[] cells = row ? line.Trim().Trim('|').Split('|') : new string[] { line };
				foreach (string cell in cells) {
					foreach (char c in Special(cell))
						Chars.Add(new Ch(c, c == PictureMark ? new InlineShape() : null));
					if (row) Chars.Add(new Ch(CellMark, null));
				}
				Chars.Add(new Ch(row ? RowMark : '\r', null));
			}
			if (Chars.Count == 0 || Chars[Chars.Count - 1].C != '\r') Chars.Add(new Ch('\r', null));
		}

		// Replaces [start, end) with chars; the ranges after it move, the ones inside collapse to start.
		internal void Replace(int start, int end, IList<Ch> chars)
		{
			Chars.RemoveRange(start, end - start);
			Chars.InsertRange(start, chars);
			int d = chars.Count - (end - start);
			foreach (Range r in Ranges) {
				r.start = r.start >= end && r.start > start ? r.start + d : Math.Min(r.start, start);
				r.end = r.end >= end && r.end > start ? r.end + d : Math.Min(r.end, start);
			}
		}

		public Range Range(ref object Start, ref object End)
		{
			int s = Start is int ? (int)Start : 0, e = End is int ? (int)End : Chars.Count;
			if (s < 0 || e > Chars.Count || s > e) throw new COMException("The requested member of the collection does not exist.");
			return new Range(this, s, e);
		}

		public void Activate()
		{
		}

		public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
			if (SaveChanges is WdSaveOptions && (WdSaveOptions)SaveChanges == WdSaveOptions.wdSaveChanges) Save(null);
			app.Documents.List.Remove(this);
		}

		public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
			ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
			ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter)
		{
			Save(FileName as string);
		}

		void Save(string file)
		{
			if (file == null && (fullName == null || readOnly))
				throw new COMException("This document is read-only or has no file name; use Save As.");
			try {
				File.WriteAllText(file ?? fullName, ToRtf(Chars, Chars.Count - 1), Encoding.ASCII);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
				throw new COMException(e.Message, e);
			}
			if (file != null) {
				fullName = Path.GetFullPath(file);
				readOnly = false;
			}
		}

		// RTF of chars[0, count): paragraphs, table rows, pictures (see InlineShape.WriteRtf).
		internal static string ToRtf(IList<Ch> chars, int count)
		{
			StringBuilder s = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}").AppendLine();
			for (int i = 0; i < count; i++) {
				if (i == 0 || chars[i - 1].C == '\r' || chars[i - 1].C == RowMark) {
					int j = i, cells = 0;
					for (; j < chars.Count && chars[j].C != '\r' && chars[j].C != RowMark; j++)
						if (chars[j].C == CellMark) cells++;
					if (j < chars.Count && chars[j].C == RowMark) {
						s.Append(@"\trowd");
						for (int k = 1; k <= cells; k++) s.Append(@"\cellx").Append(k * 9000 / cells);
						s.Append(@"\pard\intbl ");
					}
					else s.Append(@"\pard ");
				}
				char c = chars[i].C;
				switch (c) {
				case '\r': s.AppendLine(@"\par"); break;
				case RowMark: s.AppendLine(@"\row"); break;
				case CellMark: s.Append(@"\cell "); break;
				case '\v': s.Append(@"\line "); break;
				case '\t': s.Append(@"\tab "); break;
				case PictureMark: chars[i].Shape.WriteRtf(s); break;
				default: Escape(s, c.ToString()); break;
				}
			}
			return s.Append('}').ToString();
		}

		// Word's codes for special characters: ^g picture, ^l line break, ^t tab, ^p paragraph, ^^ caret.
		internal static string Special(string text)
		{
			StringBuilder s = new StringBuilder();
			for (int i = 0; i < text.Length; i++) {
				int k = text[i] == '^' && i + 1 < text.Length ? "gltp^".IndexOf(text[i + 1]) : -1;
				if (k >= 0) {
					s.Append("\u0001\v\t\r^"[k]);
					i++;
				}
				else s.Append(text[i]);
			}
			return s.ToString();
		}

		internal static void Escape(StringBuilder s, string text)
		{
			foreach (char c in text) {
				if (c == '\\' || c == '{' || c == '}') s.Append('\\').Append(c);
				else if (c < 0x80) s.Append(c);
				else s.Append(@"\u").Append((short)c).Append('?');
			}
		}
	}
}
