using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DocMaker.Tests.ObvaDex;
using Xunit;

namespace DocMaker.Tests.DocMaker
{
	/// <summary>
	/// Word export and the Word add-in through the Word stand-in (stubs/Word), driven through the
	/// program's dialogs; Word's startup folder and the desktop are in a temporary folder.
	/// </summary>
	public class WordTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "wordtests-" + Guid.NewGuid().ToString("N"));
		readonly string[] variables = { "XDG_CONFIG_HOME", "XDG_DESKTOP_DIR" };
		readonly string[] saved;
		readonly string bin = Path.GetDirectoryName(typeof(WordTests).Assembly.Location);
		MainForm main;

		public WordTests()
		{
			Directory.CreateDirectory(dir);
			saved = variables.Select(Environment.GetEnvironmentVariable).ToArray();
			// Mono's save dialog starts on the desktop folder, which must exist.
			foreach (string v in variables) Environment.SetEnvironmentVariable(v, dir);
		}

		public void Dispose()
		{
			for (int i = 0; i < variables.Length; i++) Environment.SetEnvironmentVariable(variables[i], saved[i]);
			if (main != null) main.Close();
			Directory.Delete(dir, true);
		}

		/// <summary>Opens the main window under the pointer, captures it twice and returns the two steps' texts.</summary>
		string[] RecordTwoSteps(string template)
		{
			main = new MainForm();
			main.Show();
			main.WordTemplate = template;
			main.Location = new Point(Cursor.Position.X - 100, Cursor.Position.Y - 100);
			Application.DoEvents();
			main.Recorder.Options.Capture();
			main.Recorder.Options.Capture();
			return new[] { main.CaptureOptions.FirstItem.Text, main.CaptureOptions.FirstItem.NextItemRecursive.Text };
		}

		/// <summary>Runs body; each step works the dialog on top (DialogDriver), in order, and says whether it did.</summary>
		static void Dialogs(Action body, params Func<Form, bool>[] steps)
		{
			int next = 0;
			DialogDriver driver;
			using (driver = new DialogDriver(f => { if (steps[next](f)) next++; return next < steps.Length; }))
				body();
			Assert.Null(driver.Error);
			Assert.Equal(steps.Length, next);
		}

		static Control Find(Form f, string name) { return DialogDriver.Find(f, name); }

		// The export dialog: the writer (index in its list), all items, then the button.
		static Func<Form, bool> Export(int writer, string button)
		{
			return f => {
				if (!(f is ExportForm)) return false;
				((ListBox)Find(f, "lstWriters")).SelectedIndex = writer;
				((RadioButton)Find(f, "chkAllItems")).Checked = true;
				((CheckBox)Find(f, "chkOpenAfterSave")).Checked = false;
				f.BeginInvoke((Action)((Button)Find(f, button)).PerformClick);
				return true;
			};
		}

		// Mono's save dialog: the file name box and its Save button.
		static Func<Form, bool> SaveAs(string file)
		{
			return f => {
				ComboBox name = All(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
				if (name == null || f.AcceptButton == null || f is ExportForm) return false;
				name.Text = file;
				f.BeginInvoke((Action)((Button)f.AcceptButton).PerformClick);
				return true;
			};
		}

		static Control[] All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))).ToArray(); }

		static Func<Form, bool> Answer(string text, DialogResult result)
		{
			return f => {
				string shown = DialogDriver.MessageText(f);
				if (shown == null) return false;
				Assert.StartsWith(text, shown);
				f.DialogResult = result;
				return true;
			};
		}

		// The trial's reminder before each export (ObvaDex.Register).
		static readonly Func<Form, bool> Trial = Close(typeof(global::ObvaDex.Register), DialogResult.Cancel);

		static Func<Form, bool> Close(Type form, DialogResult result)
		{
			return f => {
				if (!form.IsInstanceOfType(f)) return false;
				f.DialogResult = result;
				return true;
			};
		}

		string Template { get { return Path.Combine(bin, "Templates", "en", "Normal.doc"); } }

		[Fact]
		public void ExportsTwoStepsInEachWordMode()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			string[] texts = RecordTwoSteps(Template);
			// Writers 2, 3, 4: Word (embedded pictures), Word.Link, Word.LinkAndEmbed.
			foreach (int writer in new[] { 2, 3, 4 }) {
				bool kept = writer != 3, linked = writer != 2;
				string file = Path.Combine(dir, "steps" + writer + ".doc");
				Dialogs(() => ExportForm.ShowExportForm(main, false), Export(writer, "bOK"), Trial, SaveAs(file));

				string rtf = File.ReadAllText(file);
				Assert.StartsWith(@"{\rtf1", rtf);
				Assert.Contains(@"\pard 1. " + texts[0] + @"\line ", rtf);
				Assert.Contains(@"\pard 2. " + texts[1] + @"\line ", rtf);
				MatchCollection picts = Regex.Matches(rtf, @"\{\\pict\\pngblip[^ \r\n]*\r?\n([0-9a-f]+)\}");
				Assert.Equal(kept ? 2 : 0, picts.Count);
				foreach (Match m in picts) {
					byte[] png = Enumerable.Range(0, m.Groups[1].Length / 2).Select(i => Convert.ToByte(m.Groups[1].Value.Substring(i * 2, 2), 16)).ToArray();
					using (Image img = Image.FromStream(new MemoryStream(png)))
						Assert.True(img.Width > 0 && img.Height > 0);
				}
				MatchCollection links = Regex.Matches(rtf, @"INCLUDEPICTURE ""([^""]+)""");
				Assert.Equal(linked ? 2 : 0, links.Count);
				foreach (Match m in links)
					Assert.True(File.Exists(Path.Combine(dir, m.Groups[1].Value)), m.Groups[1].Value);
			}
		}

		[Fact]
		public void CopyAsWordPutsTheStepsOnTheClipboard()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			string[] texts = RecordTwoSteps(Template);
			Dialogs(() => ExportForm.ShowExportForm(main, true), Export(2, "bCopy"), Trial);
			// The image item's line break stays Word's \v in the text.
			Assert.Equal("1. " + texts[0] + "\v\r\n2. " + texts[1] + "\v\r\n", Clipboard.GetText());
			// A document to fill: the steps follow its text, and no file is saved.
			main.WordDocTemplate = Path.Combine(dir, "manual.doc");
			File.WriteAllText(main.WordDocTemplate, "Manual\n");
			Dialogs(() => ExportForm.ShowExportForm(main, true), Export(2, "bCopy"), Trial);
			Assert.Equal("Manual1. " + texts[0] + "\v\r\n2. " + texts[1] + "\v\r\n", Clipboard.GetText());
			Assert.Single(Directory.GetFiles(dir, "*.doc"));
		}

		[Fact]
		public void MissingTemplateAsksForOptionsUntilCancelled()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			RecordTwoSteps(Path.Combine(dir, "missing.doc"));
			string error = Resources.GetString("CannotReadTemplate");
			Dialogs(() => ExportForm.ShowExportForm(main, false), Export(2, "bOK"), Trial,
				Answer(error, DialogResult.OK), Close(typeof(OptionsForm), DialogResult.OK),
				Answer(error, DialogResult.OK), Close(typeof(OptionsForm), DialogResult.Cancel));
			Assert.Empty(Directory.GetFiles(dir, "*.doc"));
		}

		[Fact]
		public void SetupWordAddinInstallsAndRunAgainRemoves()
		{
			// The add-in is taken from beside the running program: here the test runner.
			string src = Path.Combine(Application.StartupPath, "ClickRecMacros.dot");
			bool placed = !File.Exists(src);
			if (placed) File.Copy(Path.Combine(bin, "ClickRecMacros.dot"), src);
			try {
				string installed = Path.Combine(dir, "Microsoft", "Word", "STARTUP", "ClickRecMacros.dot");
				Dialogs(() => WordUtil.InstallStartup(null, "ClickRecMacros.dot"),
					Answer(Resources.Format("WordAddinSetupConfirm", "ClickRecMacros.dot"), DialogResult.OK),
					Answer(Resources.GetString("WordAddinSetupDone"), DialogResult.OK));
				Assert.True(File.Exists(installed));
				Dialogs(() => WordUtil.InstallStartup(null, "ClickRecMacros.dot"),
					Answer(Resources.Format("WordAddinAlreadySetup", "ClickRecMacros.dot"), DialogResult.OK),
					Answer(Resources.GetString("WordAddinRemoveDone"), DialogResult.OK));
				Assert.False(File.Exists(installed));
			}
			finally {
				if (placed) File.Delete(src);
			}
		}
	}
}
