/*
 * Checks ImeService readings and word splitting on Japanese text. GetPhonetic can read a whole
 * string or only a range of it. GetMorphInfo splits text into words with their readings.
 */
using System;
using Solveto.Text.Language;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	public class LanguageTests
	{
		[Fact]
		public void ImeGivesReadingsOfTheWholeTextOrARange()
		{
			using (ImeService ime = new ImeService()) {
				Assert.Equal("かんじをよむ", ime.GetPhonetic("漢字を読む"));
				Assert.Equal("じを", ime.GetPhonetic("漢字を読む", 1, 2));
				// Start 1 plus length 2 runs past the end of the two-character text.
				Assert.Throws<ArgumentOutOfRangeException>(() => ime.GetPhonetic("漢字", 1, 2));
			}
		}

		[Fact]
		public void ImeSplitsTextIntoWords()
		{
			using (ImeService ime = new ImeService()) {
				MorphInfo m = ime.GetMorphInfo("東京へ行く");
				Assert.Equal("とうきょうへいく", m.ReadingText);
				Assert.Equal(new[] { "東京", "へ", "行く" }, Array.ConvertAll(m.WordInfo, w => w.InputText));
				Assert.Equal("とうきょう", m.WordInfo[0].ReadingText);
				Assert.Null(ime.GetNextMorphInfo());
				// After the single result, GetNextMorphInfo gives null once and then throws.
				Assert.Throws<InvalidOperationException>(() => ime.GetNextMorphInfo());
			}
		}
	}
}
