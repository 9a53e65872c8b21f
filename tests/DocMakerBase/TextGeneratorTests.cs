/*
 * Pins the exact English sentences of the step-text generator. The constructor initializes the
 * generator sets and keeps TextGenerator.Current for the tests. An accessible path, written as
 * Role:Name pairs, is turned into a target phrase plus a container phrase. Those phrases are then
 * fed to the mouse, key, menu and dialog methods, whose output is a whole sentence starting with a
 * capital and ending in a period.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DocMaker.Base;
using Xunit;

namespace DocMaker.Tests.DocMakerBase
{
	public class TextGeneratorTests
	{
		/// <summary>
		/// Taken once per test instance after Initialize, so it is the set chosen for the UI
		/// culture in effect when the class is built.
		/// </summary>
		readonly TextGenerator gen;

		public TextGeneratorTests()
		{
			TextGenerators.Initialize();
			gen = TextGenerator.Current;
		}

		[Theory]
		[InlineData("en")]
		[InlineData("ja-JP")]	// no such set: the first one
		public void InitializePicksTheSetOfTheUiCultureElseTheFirst(string culture)
		{
			// The UI culture belongs to the thread, so it is saved and restored in finally,
			// leaving later tests on the culture they started with.
			CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
			try
			{
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
				// Initialize runs again after the change because Current is chosen when Initialize
				// runs.
				TextGenerators.Initialize();
				// Both cases end in English: en matches its set, and ja-JP has none, so the first
				// set is used.
				Assert.Equal("en", TextGenerator.Current.Language);
				Assert.Equal("Click the OK button.", TextGenerator.Current.Click("the OK button", null, 0));
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = saved;
			}
		}

		// The path runs from the target out to its outermost container: "Role:Name", no name = null.
		[Theory]
		[InlineData("PushButton:OK|Window:OK|Dialog:Open|Window:Open", "the OK button", " in the Open dialog box")]
		[InlineData("MenuItem:Open|MenuPopup:Recent|MenuItem:Recent|MenuPopup:File|MenuItem:File|MenuBar:Application|Window:Notepad",
			"Open", " on the Recent submenu on the File menu")]
		[InlineData("MenuItem:File|MenuBar:Application|Window:Notepad", "File", " on the menu bar")]
		[InlineData("ListItem:readme.txt|List:Files|Dialog:Open", "the readme.txt item", " in the Files list in the Open dialog box")]
		[InlineData("CheckButton:|Grouping:Style|PropertyPage:Font|Dialog:Format", "the unnamed check box",
			" in the Style group on the Font tab in the Format dialog box")]
		[InlineData("Graphic:Logo|Client:", "the Logo graphic", null)]	// no rule: default target, system role text
		public void TargetNameFromAccessiblePath(string path, string name, string parent)
		{
			// Each pair becomes an AccessibleItem. The role text must be an AccessibleRole member
			// name, and an empty name turns into null, so CheckButton: gives a nameless check box
			// phrased as the unnamed check box.
			AccessibleItem[] items = path.Split('|').Select(s => s.Split(':')).Select(p => new AccessibleItem(
				(AccessibleRole)Enum.Parse(typeof(AccessibleRole), p[0]), p[1].Length == 0 ? null : p[1])).ToArray();
			string parentText;
			// The target phrase is returned, and the container phrase comes back through
			// parentText, null when no rule gives one.
			Assert.Equal(name, gen.GetTargetName(items, out parentText));
			Assert.Equal(parent, parentText);
		}

		[Fact]
		public void TargetNameFromWindowTextAndEmptyPath()
		{
			// The window-text overload wraps the caption as the ... window.
			Assert.Equal("the Untitled - Notepad window", gen.GetTargetName("Untitled - Notepad", 0, null));
			// parentText starts non-null, so the check below shows that an empty path sets it to
			// null rather than leaving it untouched.
			string parentText = "x";
			Assert.Equal("unnamed", gen.GetTargetName(new AccessibleItem[0], out parentText));
			Assert.Null(parentText);
		}

		[Fact]
		public void MouseSentencesNameTheButton()
		{
			// The last argument is the mouse button index. The sentences show 0 as left, 1 as
			// right and 2 as middle.
			Assert.Equal("Press and hold the left mouse button on the OK button in the Open dialog box.",
				gen.MouseDown("the OK button", " in the Open dialog box", 0));
			// A null target reads unnamed, and a null parent adds nothing to the sentence.
			Assert.Equal("Release the right mouse button over unnamed.", gen.MouseUp(null, null, 1));
			Assert.Equal("Click the OK button.", gen.Click("the OK button", null, 0));
			Assert.Equal("Right-click unnamed.", gen.Click(null, null, 1));
			// ids past the lists use the last format and the last button name
			Assert.Equal("Click the OK button with the mouse button 6.", gen.Click("the OK button", null, 5));
			Assert.Equal("Double-click the a.txt item.", gen.DoubleClick("the a.txt item", null, 0));
			Assert.Equal("Double-click the a.txt item with the middle mouse button.", gen.DoubleClick("the a.txt item", null, 2));
			Assert.Equal("Select Open on the File menu.", gen.MenuClick("Open", " on the File menu", 0));
		}

		[Fact]
		public void DragSentenceUsesTheEndsGiven()
		{
			// Drag takes zero, one or two ends. A single end, passed first or second, names what
			// is dragged, and a destination is added only when both are given.
			Assert.Equal("Drag the mouse.", gen.Drag());
			Assert.Equal("Drag the a.txt item.", gen.Drag("the a.txt item"));
			Assert.Equal("Drag the a.txt item.", gen.Drag(null, "the a.txt item"));
			Assert.Equal("Drag the a.txt item to the Trash window.", gen.Drag("the a.txt item", "the Trash window"));
		}

		[Fact]
		public void KeyChooseAndValueSentences()
		{
			Assert.Equal("Press the Enter key.", gen.KeyPress("Enter"));
			Assert.Equal("Press the unnamed key.", gen.KeyPress(null));
			Assert.Equal("Choose the a.txt item in the Files list.", gen.Choose("the a.txt item", " in the Files list"));
			// A string value is quoted and placed in the target. The bool overload below selects
			// or clears a check box instead.
			Assert.Equal("Enter \"Bob\" in the Name box.", gen.SetValue("the Name box", null, "Bob"));
			Assert.Equal("Enter \"Bob\" in unnamed.", gen.SetValue(null, null, "Bob"));
			Assert.Equal("Select the Bold check box.", gen.SetValue("the Bold check box", null, true));
			Assert.Equal("Clear the Bold check box.", gen.SetValue("the Bold check box", null, false));
		}

		[Fact]
		public void MenuAndDialogMarkers()
		{
			Assert.Equal("Open the menu.", gen.MenuStart());
			Assert.Equal("Close the menu.", gen.MenuEnd());
			Assert.Equal("Open the File menu.", gen.MenuPopupStart("File"));
			Assert.Equal("Open the unnamed menu.", gen.MenuPopupStart(null));
			Assert.Equal("Close the submenu.", gen.MenuPopupEnd());
			// With the flag true, a null text gives the generic dialog sentence and a text gives
			// the message box sentence. With it false, the text is the dialog's name.
			Assert.Equal("A dialog box opens.", gen.DialogStart(null, true));
			Assert.Equal("The Open dialog box opens.", gen.DialogStart("Open", false));
			Assert.Equal("A message box appears with the message \"Save changes?\".", gen.DialogStart("Save changes?", true));
			Assert.Equal("The dialog box closes.", gen.DialogEnd());
		}

		[Fact]
		public void MakeSentenceCapitalisesAndEnds()
		{
			// The format gets its argument, the first letter is capitalised and a period is added.
			// Text starting with a digit only gains the period.
			Assert.Equal("The File menu opens.", gen.MakeSentence("the {0} menu opens", "File"));
			Assert.Equal("3 files.", gen.MakeSentence("3 files"));
		}
	}
}
