using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DocMaker.Tests.ObvaDex;
using DocMakerHook;
using global::ObvaDex;
using Xunit;

namespace DocMaker.Tests.DocMaker
{
	/// <summary>
	/// Each test runs in a registry and HOME of its own (OwnRegistry: a fresh trial, so the licence
	/// check shows the Register dialog and passes): the program's window records two steps of a
	/// real X window, then the export dialog is worked as a user would.
	/// </summary>
	public class ExportTests : IDisposable
	{
		MainForm main;
		Form window, popup;
		CaptureItem first, second;
		string desk;
		int registers, options;

		public ExportTests()
		{
			// An X connection of the runner's own: Xvfb resets, refusing connections, whenever its
			// last client leaves, as each child process does.
			Application.DoEvents();
		}

		public void Dispose()
		{
			if (main != null)
				main.Dispose();
			if (window != null)
				window.Dispose();
			if (popup != null)
				popup.Dispose();
		}

		static void Pump()
		{
			for (int i = 0; i < 30; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		static void Run(string file, string args)
		{
			using (Process p = Process.Start(file, args))
				p.WaitForExit();
		}

		/// <summary>A window of its own with one button, clicked (PrintScreen) and recorded as a step.</summary>
		Form Step(string title, Rectangle bounds, Color back, string button)
		{
			Form form = new Form();
			form.StartPosition = FormStartPosition.Manual;
			form.Bounds = bounds;
			form.Text = title;
			form.BackColor = back;
			Button b = new Button();
			b.Text = button;
			b.Bounds = new Rectangle(30, 40, 90, 40);
			form.Controls.Add(b);
			form.Show();
			Pump();
			Rectangle r = b.RectangleToScreen(b.ClientRectangle);
			Run("xdotool", string.Format("mousemove {0} {1}", r.X + 20, r.Y + 15));
			Pump();
			main.CaptureOptions.Capture();
			return form;
		}

		/// <summary>Two recorded steps: OK in a green window, then Next in a smaller one over it.</summary>
		void Record()
		{
			// the HTML template beside the program (the runner is not the program's folder)
			string template = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Templates/en/Normal.htm");
			desk = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			Directory.CreateDirectory(desk);
			main = new MainForm();
			main.StartPosition = FormStartPosition.Manual;
			main.Bounds = new Rectangle(0, 0, 600, 500);
			main.Show();
			main.HtmlTemplate = template;
			window = Step("Steps", new Rectangle(700, 300, 320, 200), Color.LightGreen, "OK");
			popup = Step("Next step", new Rectangle(900, 420, 200, 150), SystemColors.Control, "Next");
			first = main.CaptureOptions.FirstItem;
			second = first.NextItemRecursive;
			Assert.Null(second.NextItemRecursive);
		}

		/// <summary>A dialog of Mono's: the file name or folder is filled in on one tick, OK/Save pressed on the next.</summary>
		Form answered;
		void Answer(Form f, string path)
		{
			foreach (Control c in f.Controls)
			{
				if (answered != f && c.GetType().Name == "FolderBrowserTreeView")
					c.GetType().GetProperty("SelectedPath").SetValue(c, path, null);
				else if (answered != f && c is ComboBox && c.Text == "")
					c.Text = path;
				else if (answered == f && c is Button && (c.Text == "OK" || c.Text == "Save"))
					f.BeginInvoke((Action)((Button)c).PerformClick);
			}
			answered = f;
		}

		/// <summary>
		/// Works the export dialog (writer, scope, image format, open after save, OK or Copy),
		/// closes the Register dialog, answers the file or folder dialog with path; returns the
		/// texts of the message boxes shown.
		/// </summary>
		string Export(string writer, string scope, string path, bool copy = false, string mime = "image/png", bool open = false)
		{
			string shown = "";
			bool clicked = false, done = false;
			DialogDriver driver;
			using (driver = new DialogDriver(f =>
			{
				if (f is ExportForm)
				{
					if (done)
						f.Close();
					else if (!clicked)
					{
						clicked = true;
						ListBox list = (ListBox)DialogDriver.Find(f, "lstWriters");
						list.SelectedItem = list.Items.Cast<global::DocMaker.DocWriter.DocWriter>().First(w => w.Id == writer);
						ComboBox formats = (ComboBox)DialogDriver.Find(f, "lstImageFormat");
						formats.SelectedItem = formats.Items.Cast<ImageCodecInfo>().First(c => c.MimeType == mime);
						((RadioButton)DialogDriver.Find(f, scope)).Checked = true;
						((CheckBox)DialogDriver.Find(f, "chkOpenAfterSave")).Checked = open;
						Button b = (Button)DialogDriver.Find(f, copy ? "bCopy" : "bOK");
						f.BeginInvoke((Action)(() => { b.PerformClick(); done = true; }));
					}
				}
				else if (f is Register || f is OptionsForm)
				{
					registers += f is Register ? 1 : 0;
					options += f is OptionsForm ? 1 : 0;
					f.Close();
				}
				else if (f.GetType().FullName.Contains("CommonDialog"))
					Answer(f, path);
				else if (!(f is BusyState))
				{
					shown += DialogDriver.MessageText(f);
					f.Close();
				}
				return true;
			}))
			{
				ExportForm.ShowExportForm(main, copy);
			}
			Assert.Null(driver.Error);
			return shown;
		}

		static Bitmap ImageOf(CaptureItem item)
		{
			return (Bitmap)item.CreateImage(MainForm.Current.CaptureOptions);
		}

		[Fact]
		public void HtmlHoldsTheNumberedStepsAndTheirResizedImages()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			main.TextAutoNumberStart = 5;
			main.ResizeImage = 50;
			string htm = Path.Combine(desk, "steps.htm");
			Assert.Equal("", Export("Html", "chkAllItems", htm));
			Assert.Equal(1, registers);
			string html = File.ReadAllText(htm);
			int step = 5;
			foreach (CaptureItem item in new[] { first, second })
			{
				string img = "steps.files/image00" + step + ".png";
				using (Bitmap full = ImageOf(item))
				using (Bitmap saved = new Bitmap(Path.Combine(desk, img)))
				{
					Assert.Equal(full.Width / 2, saved.Width);
					Assert.Contains(string.Format("<p>{0}. {1}<br>\n<img src=\"{2}\" width=\"{3}\" height=\"{4}\"></p>",
						step, System.Web.HttpUtility.HtmlEncode(item.Text), img, saved.Width, saved.Height), html);
				}
				step++;
			}
			Assert.Equal(2, Directory.GetFiles(Path.Combine(desk, "steps.files")).Length);
			Assert.EndsWith("</body>\n</html>\n", html);
		}

		[Fact]
		public void TextGoesToAFileThatOpensAfterSaveAndToTheClipboard()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			// xdg-open, as the desktop would run it: notes what it was asked to open
			string bin = Path.Combine(desk, "bin"), opened = Path.Combine(desk, "opened");
			Directory.CreateDirectory(bin);
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
			Run("chmod", "+x " + Path.Combine(bin, "xdg-open"));
			Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
			string txt = Path.Combine(desk, "steps.txt");
			// an edited step text with letters beyond ASCII (Encoding.Default needs the UTF-8 locale)
			first.UserText = "Caf\u00e9 \u65e5\u672c";
			string expected = "1. Caf\u00e9 \u65e5\u672c\n2. " + second.Text + "\n";

			Assert.Equal("", Export("TextOnly", "chkAllItems", txt, open: true));
			Assert.Equal(expected, File.ReadAllText(txt));
			for (int i = 0; i < 50 && !File.Exists(opened); i++)
				System.Threading.Thread.Sleep(100);
			Assert.Equal(txt + "\n", File.ReadAllText(opened));

			Assert.Equal("", Export("TextOnly", "chkAllItems", null, copy: true));
			Assert.Equal(expected, Clipboard.GetText());
			Assert.Equal(2, registers);
		}

		[Fact]
		public void ImagesGoToNumberedFilesOfTheChosenFormatInTheChosenFolder()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			string dir = Path.Combine(desk, "shots");
			Directory.CreateDirectory(dir);
			Assert.Equal("", Export("ImageOnly", "chkAllItems", dir, mime: "image/jpeg"));
			Assert.Equal(new[] { "image001.jpg", "image002.jpg" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
			using (Bitmap full = ImageOf(second))
			using (Image saved = Image.FromFile(Path.Combine(dir, "image002.jpg")))
			{
				Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
				Assert.Equal(full.Size, saved.Size);
			}
		}

		[Fact]
		public void TheSelectedStepGoesToOneImageFile()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			second.MakeVisible();
			Assert.Equal("", Export("ImageOnly", "chkSelectedItem", Path.Combine(desk, "one.PNG")));
			// the extension in lower case, as the image options say by default
			using (Bitmap full = ImageOf(second))
			using (Image saved = Image.FromFile(Path.Combine(desk, "one.png")))
				Assert.Equal(full.Size, saved.Size);
			Assert.Single(Directory.GetFiles(desk));
		}

		[Fact]
		public void RtfHoldsOnlyTheCheckedSteps()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			first.Checked = false;
			string file = Path.Combine(desk, "steps.rtf");
			Assert.Equal("", Export("Rtf", "chkCheckedItems", file));
			using (RichTextBox box = new RichTextBox())
			{
				box.Rtf = File.ReadAllText(file);
				// Mono's RichTextBox drops the pasted images: the text is all (README)
				Assert.Equal("1. " + second.Text, box.Text.Trim());
			}
			Assert.Equal("", Export("Rtf", "chkCheckedItems", null, copy: true));
			Assert.Equal(File.ReadAllText(file), Clipboard.GetData(DataFormats.Rtf));
		}

		[Fact]
		public void PreviewShowsTheCheckedStepsNumberedFromTheStartNumber()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			main.TextAutoNumberStart = 3;
			string shown = null, withoutImages = null;
			using (new DialogDriver(f =>
			{
				if (f is PreviewForm)
				{
					RichTextBox rtf = (RichTextBox)DialogDriver.Find(f, "rtf");
					shown = rtf.Text;
					((CheckBox)DialogDriver.Find(f, "chkShowImage")).Checked ^= true;
					withoutImages = rtf.Text;
					f.Close();
					return false;
				}
				f.Close();
				return true;
			}))
			{
				// File > Preview: the licence check, then the preview
				typeof(MainForm).GetMethod("FilePreview", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, null });
			}
			Assert.Contains("3. " + first.Text, shown);
			Assert.Contains("4. " + second.Text, shown);
			Assert.Contains("4. " + second.Text, withoutImages);

			// A text that cannot be built (no current main window) is reported, and no preview opens.
			MainForm.Current = null;
			using (new DialogDriver(f => { shown = DialogDriver.MessageText(f); f.Close(); return false; }))
				PreviewForm.ShowPreviewForm(main);
			MainForm.Current = main;
			Assert.StartsWith(Resources.GetString("PreviewError"), shown);
		}

		static int Green(Bitmap bmp)
		{
			int n = 0;
			for (int y = 0; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++)
				{
					Color c = bmp.GetPixel(x, y);
					if (c.G > 200 && c.R < 180 && c.B < 180)
						n++;
				}
			return n;
		}

		[Fact]
		public void CompositeImageDrawsTheStepOverThePreviousOne()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			Size plain;
			using (Bitmap bmp = ImageOf(second))
			{
				plain = bmp.Size;
				Assert.Equal(0, Green(bmp));
			}
			second.MakeVisible();
			int counted = -1;
			using (new DialogDriver(f =>
			{
				((CheckBox)DialogDriver.Find(f, "chkDrawOver")).Checked = true;
				((Button)DialogDriver.Find(f, "bIncDrawOver")).PerformClick();
				counted = second.DrawOverCount;
				((Button)DialogDriver.Find(f, "bClear")).PerformClick();
				f.Close();
				return false;
			}))
			{
				typeof(MainForm).GetMethod("CompositeImage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, null });
			}
			Assert.Equal(1, counted);
			Assert.Equal(0, second.DrawOverCount);
			Assert.True(second.DrawOverPrevItem);
			// step 2's small window now lies over step 1's green one
			using (Bitmap composite = ImageOf(second))
			{
				Assert.True(composite.Width > plain.Width && composite.Height > plain.Height);
				Assert.True(Green(composite) > 20000);
			}
		}

		[Fact]
		public void TemplateThatCannotBeReadShowsTheErrorThenTheOptions()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			main.HtmlTemplate = Path.Combine(desk, "missing.htm");
			string htm = Path.Combine(desk, "steps.htm");
			Assert.StartsWith("The template could not be read.", Export("Html", "chkAllItems", htm));
			// the HTML page of the options, closed without OK: the export stops there
			Assert.Equal(1, options);
			Assert.False(File.Exists(htm));
		}

		[Fact]
		public void ExportToAFolderThatCannotBeWrittenShowsTheErrorAndWritesNothing()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			Record();
			Assert.StartsWith("The document could not be saved.", Export("Html", "chkAllItems", "/proc/steps.htm"));
			Assert.False(File.Exists("/proc/steps.htm"));
			Assert.False(Directory.Exists("/proc/steps.files"));
		}
	}
}
