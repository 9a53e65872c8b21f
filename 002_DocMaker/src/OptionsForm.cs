/*
 * Builds the options dialog in code and moves settings between its controls and MainForm. The
 * constructor calls CreatePages first, which creates every control through AddPage and Add while
 * those two share the Page and Y layout cursor. It then calls LoadSettings, which copies the
 * values of MainForm and its CaptureOptions into the controls. OnOK copies them back in the same
 * groups, saves them with RegistryExchange(true) and closes the dialog, while Cancel closes it and
 * leaves MainForm untouched. ShowOptionsForm creates, shows and disposes the dialog, opening the
 * page whose number it is given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaDex;
using DocMakerHook;

namespace DocMaker
{
	/// <summary>
	/// The options dialog. Its pages carry the numbers the writers' OptionsTab gives (1 text and
	/// RTF, 5 HTML, 6 Word); OptionsTabId names every page. OK stores the settings of MainForm and
	/// its capture options through MainForm.RegistryExchange(true).
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each value is the index of a tab. ShowOptionsForm puts the number straight into
		/// SelectedIndex, so the values follow the order of the AddPage calls in CreatePages, and
		/// adding or moving a page shifts every page after it.
		/// </summary>
		public enum OptionsTabId
		{
			General = 0,
			Text = 1,
			Images = 2,
			ImagesHtml = 3,
			ImagesFolder = 4,
			Html = 5,
			Word = 6,
			Capture = 7,
		}

		MainForm MainForm;
		TabControl Tabs = new TabControl();
		/// <summary>
		/// Page is the tab that Add places controls on, and Y is the top of its next row. AddPage
		/// resets both, so they mean something only while CreatePages runs.
		/// </summary>
		TabPage Page;
		int Y;

		CheckBox chkOpenAfterSave, chkPlaySound, chkAutoNumber, chkResizeWord, chkResizeHtml,
			chkPhotoshop, chkLowerCase, chkCursor, chkHilight;
		ComboBox lstStartAction, lstNumbering, lstScreenCapture;
		NumericUpDown numAutoNumberStart, numResize, numMinWidth, numDigits, numImageNumber;
		RadioButton radResizeNone, radResizePercent, radResizeWidth, radFolderUser;
		TextBox txtPrefix;
		Panel pnlFolder;
		FolderTextBox txtFolder;
		FileTextBox txtHtmlTemplate, txtWordTemplate, txtWordDocTemplate;

		public OptionsForm(MainForm mainForm)
		{
			MainForm = mainForm;
			Text = "Options";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(560, 330);
			Tabs.SetBounds(8, 8, 544, 278);
			Controls.Add(Tabs);
			Button ok = new Button(), cancel = new Button();
			ok.Text = "OK";
			ok.SetBounds(394, 296, 76, 26);
			// OK has no DialogResult of its own. OnOK sets it only after every setting is stored,
			// so the dialog closes after saving, while Cancel closes at once through its
			// DialogResult.
			ok.Click += new EventHandler(OnOK);
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(476, 296, 76, 26);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			// CreatePages must come first, since LoadSettings writes into the controls it creates.
			CreatePages();
			LoadSettings();
		}

		public static DialogResult ShowOptionsForm(MainForm mainForm)
		{
			return ShowOptionsForm(mainForm, mainForm, OptionsTabId.General);
		}

		public static DialogResult ShowOptionsForm(IWin32Window owner, MainForm mainForm, OptionsTabId tab)
		{
			return ShowOptionsForm(owner, mainForm, (int) tab);
		}

		/// <summary>
		/// tab is a page number; a negative one (a writer without options) opens the first page.
		/// </summary>
		public static DialogResult ShowOptionsForm(IWin32Window owner, MainForm mainForm, int tab)
		{
			// A form shown with ShowDialog is not disposed when it closes, so the using block
			// frees it once the result is read.
			using (OptionsForm dlg = new OptionsForm(mainForm))
			{
				// Clamps the page number to the existing tabs: -1 opens page 0, 5 opens the HTML
				// page, and 20 with eight tabs opens the last one, 7.
				dlg.Tabs.SelectedIndex = Math.Max(0, Math.Min(tab, dlg.Tabs.TabCount - 1));
				return dlg.ShowDialog(owner);
			}
		}

		#region Layout

		void AddPage(string text)
		{
			Page = new TabPage(text);
			Tabs.TabPages.Add(Page);
			// Rows start 12 pixels below the top of each new page.
			Y = 12;
		}

		/// <summary>
		/// Places a control on the current page, after a label when text is given (above it for a
		/// file or folder box).
		/// </summary>
		T Add<T>(T c, string text, int width) where T : Control
		{
			// A labelled control sits in a second column at x 186, to the right of a 170-pixel
			// label; a check box or radio button shows the text itself instead.
			int x = 12;
			if (text != null && !(c is ButtonBase))
			{
				Label l = new Label();
				l.Text = text;
				l.SetBounds(x, Y + 3, 170, 20);
				Page.Controls.Add(l);
				// A ReferTextBox takes the full row under its label: the label stays at Y+3 and
				// the box drops 22 pixels.
				if (c is ReferTextBox)
					Y += 22;
				else
					x = 186;
			}
			else if (text != null)
			{
				c.Text = text;
			}
			// ReferTextBox rows are 24 pixels high, all others 22.
			c.SetBounds(x, Y, width, c is ReferTextBox ? 24 : 22);
			Page.Controls.Add(c);
			// Every control ends a 30-pixel row. A check box at Y 12 leaves the next row at 42,
			// while a labelled ReferTextBox starting at 12 sits at 34 and leaves 64.
			Y += 30;
			return c;
		}

		CheckBox AddCheck(string text)
		{
			return Add(new CheckBox(), text, 500);
		}

		NumericUpDown AddNumber(string text, int min, int max)
		{
			NumericUpDown n = new NumericUpDown();
			n.Minimum = min;
			n.Maximum = max;
			return Add(n, text, 90);
		}

		/// <summary>A drop-down of "name TAB value" entries for NameValuePair.</summary>
		ComboBox AddChoice(string text, params string[] items)
		{
			ComboBox c = new ComboBox();
			c.DropDownStyle = ComboBoxStyle.DropDownList;
			c.Items.AddRange(items);
			return Add(c, text, 250);
		}

		FileTextBox AddTemplate(string text, string filter)
		{
			FileTextBox t = Add(new FileTextBox(), text, 500);
			t.Filter = filter;
			t.InitialDirectory = DocWriter.DocWriter.TemplateDirectory;
			return t;
		}

		void CreatePages()
		{
			AddPage("General");
			chkOpenAfterSave = AddCheck("Open the document after saving");
			lstStartAction = AddChoice("When recording starts:", "Leave this window as it is\tNone",
				"Minimize this window\tMinimize", "Hide this window\tHide");
			chkPlaySound = AddCheck("Play a shutter sound on each capture");
			// Without an audio output there is no sound to play.
			chkPlaySound.Enabled = MainForm.HasSound;

			AddPage("Text");
			chkAutoNumber = AddCheck("Number the steps (\"1. \")");
			numAutoNumberStart = AddNumber("First number:", 0, 99999);

			AddPage("Image Size");
			radResizeNone = Add(new RadioButton(), "Keep the captured size", 420);
			radResizePercent = Add(new RadioButton(), "Scale by a percentage", 420);
			radResizeWidth = Add(new RadioButton(), "Scale to a width in pixels", 420);
			numResize = AddNumber("Percentage or width:", 1, 10000);
			numMinWidth = AddNumber("Only images at least this wide:", 0, 10000);
			chkResizeWord = AddCheck("Word: set the size on the picture, keep the image");
			chkResizeHtml = AddCheck("HTML: set the size in the page, keep the image");
			chkPhotoshop = AddCheck("Write BMP files that every program reads");

			AddPage("Image Names");
			txtPrefix = Add(new TextBox(), "File name prefix:", 160);
			numDigits = AddNumber("Number digits:", 1, 8);
			lstNumbering = AddChoice("Numbering:", "Start at 1 for each document\tAutoReset",
				"Continue from the last number\tIncrement");
			numImageNumber = AddNumber("Next number:", 1, MainForm.ImageNumberMax);
			chkLowerCase = AddCheck("Lower-case file extension");

			AddPage("Image Folder");
			// Passing null adds no label. The height is set after Add, which has already moved Y
			// by 30 as for a 22-pixel row.
			pnlFolder = Add(new Panel(), null, 420);
			pnlFolder.Height = 100;
			string[] folders = { "A folder named after the document (name.files)\tWindows",
				"The document's folder\tDocument", "This folder:\tUser", "No images\tNone" };
			// NameValuePair splits each entry into the radio's caption and its Tag. The radios
			// share pnlFolder, so checking one clears the others.
			for (int i = 0; i < folders.Length; i++)
			{
				NameValuePair nvp = new NameValuePair(folders[i]);
				RadioButton r = new RadioButton();
				r.Text = nvp.Name;
				r.Tag = nvp.Value;
				// Radios stack 24 pixels apart, so the four fill 96 of the panel's 100 pixels.
				r.SetBounds(0, i * 24, 400, 22);
				pnlFolder.Controls.Add(r);
				// The radio whose value is User is kept, since only it controls the folder box.
				if ("User".Equals(nvp.Value))
					radFolderUser = r;
			}
			// Together with the 30 that Add already added, this puts the folder box 106 pixels
			// below the panel's top, just under its 100-pixel height.
			Y += 76;
			txtFolder = Add(new FolderTextBox(), null, 500);
			// Checking another radio unchecks User and so also raises CheckedChanged, which lets
			// one handler on this radio follow every choice in the panel.
			radFolderUser.CheckedChanged += new EventHandler(OnFolderMethodChanged);

			AddPage("HTML");
			txtHtmlTemplate = AddTemplate("HTML template:", "HTML (*.htm;*.html)|*.htm;*.html|All files (*.*)|*.*");

			AddPage("Word");
			txtWordTemplate = AddTemplate("Word template:", "Word (*.doc;*.dot)|*.doc;*.dot|All files (*.*)|*.*");
			txtWordDocTemplate = AddTemplate("Document to fill:", "Word (*.doc)|*.doc|All files (*.*)|*.*");

			AddPage("Capture");
			lstScreenCapture = AddChoice("Mouse cursor:", "Do not capture\tNone", "Capture with the screen\tNormal");
			chkCursor = AddCheck("Show the mouse cursor on new steps");
			chkHilight = AddCheck("Highlight the clicked control on new steps");
		}

		void OnFolderMethodChanged(object sender, EventArgs e)
		{
			txtFolder.Enabled = radFolderUser.Checked;
		}

		#endregion

		void LoadSettings()
		{
			MainForm m = MainForm;
			// CaptureOptions holds the Capture page's settings; the rest live on MainForm itself.
			CaptureOptions o = m.CaptureOptions;
			chkOpenAfterSave.Checked = m.OpenAfterSave;
			NameValuePair.Create(lstStartAction, m.CaptureStartAction);
			chkPlaySound.Checked = m.PlaySoundOnCapture;

			chkAutoNumber.Checked = m.TextAutoNumber;
			// NumericUpDown throws when Value is set outside Minimum and Maximum, so stored values
			// must fall within the ranges given in CreatePages, here 0 to 99999.
			numAutoNumberStart.Value = m.TextAutoNumberStart;

			// ResizeImage: 0 keeps the size, a positive value is a percentage, a negative one a width.
			radResizeNone.Checked = m.ResizeImage == 0;
			radResizePercent.Checked = m.ResizeImage > 0;
			radResizeWidth.Checked = m.ResizeImage < 0;
			// A stored -640 checks the width radio and shows 640. A stored 0 shows 100 as the
			// starting value for either scaling choice.
			numResize.Value = (m.ResizeImage == 0 ? 100 : Math.Abs(m.ResizeImage));
			numMinWidth.Value = m.ResizeImageMinWidth;
			// The names Word and Html match the ones OnOK puts into ResizeByPropertyFormatArray.
			chkResizeWord.Checked = m.IsResizeByProperty("Word");
			chkResizeHtml.Checked = m.IsResizeByProperty("Html");
			chkPhotoshop.Checked = m.ForcePhotoshopCompatible;

			txtPrefix.Text = m.ImagePrefix;
			numDigits.Value = m.ImageNumberDigits;
			NameValuePair.Create(lstNumbering, m.ImageNumberingRule);
			numImageNumber.Value = m.ImageNumber;
			chkLowerCase.Checked = m.ImageExtLowerCase;

			NameValuePair.SelectRadioButton(pnlFolder, m.ImageDirectory);
			txtFolder.Text = m.ImageDirectoryName;
			// CheckedChanged fires only on a change. When User is not selected no event came, and
			// the folder box would stay enabled as it was created; this direct call sets it either
			// way.
			OnFolderMethodChanged(null, null);

			txtHtmlTemplate.Text = m.HtmlTemplate;
			txtWordTemplate.Text = m.WordTemplate;
			txtWordDocTemplate.Text = m.WordDocTemplate;

			NameValuePair.Create(lstScreenCapture, o.ScreenCaptureMode);
			chkCursor.Checked = o.DrawMouseCursor;
			chkHilight.Checked = o.HilightControl;
		}

		void OnOK(object sender, EventArgs e)
		{
			MainForm m = MainForm;
			CaptureOptions o = m.CaptureOptions;
			m.OpenAfterSave = chkOpenAfterSave.Checked;
			m.CaptureStartAction = (CaptureStartAction) NameValuePair.GetSelectedValue(lstStartAction);
			m.PlaySoundOnCapture = chkPlaySound.Checked;

			m.TextAutoNumber = chkAutoNumber.Checked;
			m.TextAutoNumberStart = (int) numAutoNumberStart.Value;

			int size = (int) numResize.Value;
			// This is the inverse of LoadSettings. With 800 entered, the percentage radio stores
			// 800 and the width radio -800, while Keep stores 0 whatever is entered.
			m.ResizeImage = radResizePercent.Checked ? size : radResizeWidth.Checked ? -size : 0;
			m.ResizeImageMinWidth = (int) numMinWidth.Value;
			// With neither box checked, an empty array is stored.
			System.Collections.ArrayList formats = new System.Collections.ArrayList();
			if (chkResizeWord.Checked)
				formats.Add("Word");
			if (chkResizeHtml.Checked)
				formats.Add("Html");
			m.ResizeByPropertyFormatArray = (string[]) formats.ToArray(typeof(string));
			m.ForcePhotoshopCompatible = chkPhotoshop.Checked;

			m.ImagePrefix = txtPrefix.Text;
			m.ImageNumberDigits = (int) numDigits.Value;
			m.ImageNumberingRule = (ImageNumberingRule) NameValuePair.GetSelectedValue(lstNumbering);
			m.ImageNumber = (int) numImageNumber.Value;
			m.ImageExtLowerCase = chkLowerCase.Checked;

			m.ImageDirectory = (ImageDirectoryMethod) NameValuePair.GetSelectedRadioButton(pnlFolder);
			m.ImageDirectoryName = txtFolder.Text;

			// Templates inside the template folder are kept by name only.
			m.HtmlTemplate = DocWriter.DocWriter.StripTemplateDirectory(txtHtmlTemplate.Text);
			m.WordTemplate = DocWriter.DocWriter.StripTemplateDirectory(txtWordTemplate.Text);
			m.WordDocTemplate = DocWriter.DocWriter.StripTemplateDirectory(txtWordDocTemplate.Text);

			o.ScreenCaptureMode = (ScreenCaptureMode) NameValuePair.GetSelectedValue(lstScreenCapture);
			o.DrawMouseCursor = chkCursor.Checked;
			o.HilightControl = chkHilight.Checked;

			// Runs after every property above is set, so the saved state includes all changes made
			// in the dialog. Setting DialogResult afterwards closes the dialog.
			m.RegistryExchange(true);
			DialogResult = DialogResult.OK;
		}
	}
}
