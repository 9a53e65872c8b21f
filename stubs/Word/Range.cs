// Stand-in for Microsoft Word's Range, Selection, Find, Replacement and InlineShapes (automation interface) over a stand-in Document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Word
{
	public class Range
	{
		internal readonly Document Doc;
		internal int start, end;
		// What Copy last put on the clipboard, with its pictures, and its text to recognise it there.
		static List<Ch> clip;
		static string clipText;

		internal Range(Document doc, int start, int end)
		{
			Doc = doc;
			this.start = start;
			this.end = end;
			doc.Ranges.Add(this);
		}

		public Application Application { get { return Doc.Application; } }
		public int Start { get { return start; } set { start = value; end = Math.Max(end, value); } }
		public int End { get { return end; } set { end = value; start = Math.Min(start, value); } }
		public InlineShapes InlineShapes { get { return new InlineShapes(this); } }

		public void SetRange(int Start, int End)
		{
			start = Start;
			end = End;
		}

		public void Select() { Application.SelectionObject.Range = new Range(Doc, start, end); }

		// The end of a document is before its last paragraph mark.
		public void Collapse(ref object Direction)
		{
			if (Direction is WdCollapseDirection && (WdCollapseDirection)Direction == WdCollapseDirection.wdCollapseEnd)
				start = end = Math.Min(end, Doc.Chars.Count - 1);
			else
				end = start;
		}

		// wdRow: the table row around the range, nothing outside a table; other units: the paragraph.
		public int Expand(ref object Unit)
		{
			List<Ch> c = Doc.Chars;
			bool row = Unit is WdUnits && (WdUnits)Unit == WdUnits.wdRow;
			Func<char, bool> stop = ch => ch == '\r' || ch == Document.RowMark || (!row && ch == Document.CellMark);
			int s = start, e = Math.Max(start, end - 1);
			while (s > 0 && !stop(c[s - 1].C)) s--;
			while (e < c.Count - 1 && !stop(c[e].C)) e++;
			if (row && c[e].C != Document.RowMark) return 0;
			int added = start - s + e + 1 - end;
			start = s;
			end = e + 1;
			return added;
		}

		/// <summary>
		/// Unit is ignored. Count counts characters and is used only for a collapsed range, whereas
		/// Word deletes Count of the given unit.
		/// </summary>
		public int Delete(ref object Unit, ref object Count)
		{
			int e = start < end ? end : Math.Min(start + (Count is int ? (int)Count : 1), Doc.Chars.Count - 1);
			int n = e - start;
			Doc.Replace(start, e, new Ch[0]);
			return n;
		}

		public void Copy()
		{
			clip = Doc.Chars.GetRange(start, end - start);
			StringBuilder text = new StringBuilder();
			foreach (Ch c in clip) {
				if (c.C == '\r' || c.C == Document.RowMark) text.Append("\r\n");
				else if (c.C == Document.CellMark) text.Append('\t');
				else if (c.C != Document.PictureMark) text.Append(c.C);
			}
			clipText = text.ToString();
			DataObject data = new DataObject();
			data.SetData(DataFormats.Rtf, Document.ToRtf(clip, clip.Count));
			data.SetData(DataFormats.UnicodeText, clipText);
			Clipboard.SetDataObject(data, true);
		}

		// Pastes what Copy put there while the clipboard still holds it, else the clipboard's text.
		public void Paste()
		{
			string text = Clipboard.GetText();
			List<Ch> chars = new List<Ch>();
			if (clip != null && text == clipText) {
				foreach (Ch c in clip) chars.Add(new Ch(c.C, c.Shape == null ? null : c.Shape.Clone()));
			}
			else {
				foreach (char c in text.Replace("\r\n", "\r").Replace('\n', '\r')) chars.Add(new Ch(c, null));
			}
			Doc.Replace(start, end, chars);
			end = start + chars.Count;
		}
	}

	public class InlineShapes
	{
		readonly Range range;

		internal InlineShapes(Range range) { this.range = range; }

		// A relative file is found from the folder of ChangeFileOpenDirectory; a linked picture keeps the name as given.
		public InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
		{
			Word.Range at = Range as Word.Range ?? range;
			bool link = LinkToFile is bool && (bool)LinkToFile;
			InlineShape shape = new InlineShape();
			string path = Path.Combine(at.Doc.Application.FileOpenDirectory, FileName);
			using (Image img = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)))) {
				shape.Width = img.Width;
				shape.Height = img.Height;
				if (!link || SaveWithDocument is bool && (bool)SaveWithDocument) {
					MemoryStream png = new MemoryStream();
					img.Save(png, ImageFormat.Png);
					shape.Png = png.ToArray();
				}
			}
			if (link) shape.Link = FileName;
			at.Doc.Replace(at.start, at.end, new Ch[] { new Ch(Document.PictureMark, shape) });
			return shape;
		}
	}

	public class InlineShape
	{
		internal string Link;
		internal byte[] Png;
		internal int Width, Height;

		public float ScaleWidth { get; set; } = 100;
		public float ScaleHeight { get; set; } = 100;

		internal InlineShape Clone() { return (InlineShape)MemberwiseClone(); }

		// Kept pictures as \pict\pngblip; linked ones as an INCLUDEPICTURE field (\d: the data is not kept).
		internal void WriteRtf(StringBuilder s)
		{
			StringBuilder pict = new StringBuilder();
			if (Png != null) {
				pict.Append(@"{\pict\pngblip\picw").Append(Width).Append(@"\pich").Append(Height)
					.Append(@"\picwgoal").Append(Width * 15).Append(@"\pichgoal").Append(Height * 15)
					.Append(@"\picscalex").Append((int)ScaleWidth).Append(@"\picscaley").Append((int)ScaleHeight).AppendLine();
				foreach (byte b in Png) pict.Append(b.ToString("x2"));
				pict.Append('}');
			}
			if (Link == null) {
				s.Append(pict);
				return;
			}
			s.Append(@"{\field{\*\fldinst INCLUDEPICTURE """);
			Document.Escape(s, Link.Replace(@"\", @"\\"));
			s.Append(Png == null ? @""" \\d}" : @"""}").Append(@"{\fldrslt ").Append(pict).Append("}}");
		}
	}

	public class Selection
	{
		/// <summary>
		/// This is null until Range.Select runs, so Start, End and Find.Execute fail before then,
		/// whereas Word always has a selection.
		/// </summary>
		internal Range Range;
		Find find;

		internal Selection() { }

		public int Start { get { return Range.Start; } }
		public int End { get { return Range.End; } }
		// Word keeps the settings of its Find between searches.
		public Find Find { get { return find ?? (find = new Find(this)); } }
	}

	public class Find
	{
		readonly Selection selection;
		readonly Replacement replacement = new Replacement();

		internal Find(Selection selection) { this.selection = selection; }

		public string Text { get; set; } = "";
		public Replacement Replacement { get { return replacement; } }
		public bool Forward { get; set; } = true;
		public WdFindWrap Wrap { get; set; }
		public bool Format { get; set; }
		public bool MatchCase { get; set; }
		public bool MatchWholeWord { get; set; }
		public bool MatchByte { get; set; }
		public bool MatchAllWordForms { get; set; }
		public bool MatchSoundsLike { get; set; }
		public bool MatchWildcards { get; set; }
		public bool MatchFuzzy { get; set; }

		public void ClearFormatting() { Format = false; }

		// Searches the selection (from a collapsed selection: to the end, or the start when backward);
		// the selection becomes the match, or its replacement.
		public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
			object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
			object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
			object MatchAlefHamza = null, object MatchControl = null)
		{
			// FindText and every other argument except Replace are ignored here. Text, Forward and
			// MatchCase come from the properties, and Wrap, MatchWholeWord and MatchWildcards have
			// no effect, unlike in Word.
			Range sel = selection.Range;
			List<Ch> c = sel.Doc.Chars;
			string pattern = Document.Special(Text);
			int lo = sel.start, hi = sel.end, n = pattern.Length;
			if (lo == hi) {
				if (this.Forward) hi = c.Count;
				else lo = 0;
			}
			for (int k = 0; k <= hi - lo - n; k++) {
				int i = this.Forward ? lo + k : hi - n - k, j = 0;
				while (j < n && (this.MatchCase ? c[i + j].C == pattern[j] : char.ToUpperInvariant(c[i + j].C) == char.ToUpperInvariant(pattern[j]))) j++;
				if (j < n) continue;
				// Any Replace value other than wdReplaceNone replaces only this first match, and
				// the replacement is plain text.
				if (Replace is WdReplace && (WdReplace)Replace != WdReplace.wdReplaceNone) {
					List<Ch> with = new List<Ch>();
					foreach (char ch in replacement.Text) with.Add(new Ch(ch, null));
					sel.Doc.Replace(i, i + n, with);
					n = with.Count;
				}
				sel.start = i;
				sel.end = i + n;
				return true;
			}
			return false;
		}
	}

	public class Replacement
	{
		public string Text { get; set; } = "";

		/// <summary>
		/// Does nothing, because no formatting is kept for a replacement in this stub.
		/// </summary>
		public void ClearFormatting() { }
	}
}
