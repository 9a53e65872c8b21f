/*
 * Checks NorneRio.Clipboard against the Windows Forms clipboard: text it sets reads back through
 * GetText, and EmptyClipboard leaves no text behind.
 */
using Xunit;
using WinFormsClipboard = System.Windows.Forms.Clipboard;

namespace DocMaker.Tests.NorneRio
{
	public class ClipboardTests
	{
		[Fact]
		public void TextPutOnTheClipboardReadsBack()
		{
			global::NorneRio.Clipboard.SetDataObject("Click the OK button");
			Assert.Equal("Click the OK button", WinFormsClipboard.GetText());
		}

		[Fact]
		public void EmptyClipboardRemovesTheText()
		{
			global::NorneRio.Clipboard.SetDataObject("step 1", true);
			global::NorneRio.Clipboard.EmptyClipboard();
			Assert.False(WinFormsClipboard.ContainsText());
		}
	}
}
