/*
 * Main window of a screen-recording documenter: a Recorder fills the tree view with captured
 * items, and the picture box on the right shows the one selected. Every menu and toolbar action is
 * registered as a named command in the shared CommandManager, and each group's update handler
 * turns those commands on or off from the recorder and selection state. Options live in fields
 * marked with RegistryAttribute and are loaded in the constructor and saved on close by
 * RegistryExchange. Form fields and Recorder.Options are exchanged together. Global hot keys start
 * and stop recording or capture while the window is hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Solveto.Windows.Forms;
using System.IO;

using NorneRio;
using ObvaDex;
using DocMakerHook;
using DocMaker.Base;

namespace DocMaker
{
	//************************************************************************
	public class MainForm : System.Windows.Forms.Form
	{
		#region Constants

		/// <summary>
		/// Upper bound for ImageNumber under the Increment rule, whatever ImageNumberDigits is:
		/// eight digits of nines.
		/// </summary>
		public const int ImageNumberMax = 99999999;
		/// <summary>
		/// Lowest accessibility library version InitializeRecorder accepts without showing the
		/// MsaaTooOld warning.
		/// </summary>
		public static System.Version MsaaMin = new System.Version(4, 2, 3100, 0);

		#endregion

		#region Fields

		/// <summary>
		/// Set in the constructor to the single form instance so other code can reach it
		/// statically.
		/// </summary>
		public static MainForm Current;

		/// <summary>
		/// Owns the captured items and their options. It is null before InitializeRecorder runs and
		/// after Dispose, which WndProc checks for.
		/// </summary>
		public DocMakerHook.Recorder Recorder;

		// registry options

		[RegistryAttribute(DefaultValue = true)]
		public bool OpenAfterSave;

		/// <summary>
		/// Created in the constructor from Recorder.Options and placed in ImagePanel. It shows the
		/// selected item and holds the scale, shrink-to-fit and control display that the View
		/// commands change.
		/// </summary>
		[RegistryAttribute]
		CaptureItemPictureBox ItemImage;

		/// <summary>
		/// Chosen window behavior when recording starts: StartRecord minimizes or hides the form
		/// for the matching values and leaves it alone otherwise.
		/// </summary>
		[RegistryAttribute(DefaultValue = CaptureStartAction.Minimize)]
		public CaptureStartAction CaptureStartAction;

		/// <summary>
		/// Read by RegistryExchange to decide whether Recorder.Options receives CaptureSound or
		/// null.
		/// </summary>
		[RegistryAttribute(DefaultValue = true)]
		public bool PlaySoundOnCapture;

		/// <summary>
		/// Left null when the machine reports no sound output device, so HasSound is false and no
		/// sound is ever handed to the options.
		/// </summary>
		Sound CaptureSound;

		[RegistryAttribute(DefaultValue = true)]
		public bool TextAutoNumber;

		[RegistryAttribute(DefaultValue = 1)]
		public int TextAutoNumberStart;

		/// <summary>
		/// Zero disables resizing, a positive value is a percentage, and a negative value is a
		/// target width in pixels; see GetResizedImageSize.
		/// </summary>
		[RegistryAttribute(DefaultValue = 0)]
		public int ResizeImage;

		/// <summary>
		/// Images narrower than this keep their size in GetResizedImageSize.
		/// </summary>
		[RegistryAttribute(DefaultValue = 0)]
		public int ResizeImageMinWidth;

		/// <summary>
		/// Comma-separated format names, read through ResizeByPropertyFormatArray.
		/// </summary>
		[RegistryAttribute(DefaultValue = "Word")]
		public string ResizeByPropertyFormats;

		[RegistryAttribute(DefaultValue = true)]
		public bool ForcePhotoshopCompatible;

		[RegistryAttribute(DefaultValue = "image")]
		public string ImagePrefix;

		[RegistryAttribute(DefaultValue = 3)]
		public int ImageNumberDigits;

		/// <summary>
		/// Not persisted; RegistryExchange rebuilds it from ImagePrefix and ImageNumberDigits each
		/// time it runs.
		/// </summary>
		public string ImageStringFormat;

		[RegistryAttribute(DefaultValue = ImageNumberingRule.AutoReset)]
		public ImageNumberingRule ImageNumberingRule;

		/// <summary>
		/// Next number handed out by GetImageFileName under the Increment rule, and saved with the
		/// other options so numbering continues across sessions.
		/// </summary>
		[RegistryAttribute(DefaultValue = 1)]
		public int ImageNumber;

		[RegistryAttribute(DefaultValue = true)]
		public bool ImageExtLowerCase;

		/// <summary>
		/// The initializer and the attribute default agree, so the value is the same before and
		/// after a load finds no stored entry.
		/// </summary>
		[RegistryAttribute(DefaultValue = ImageDirectoryMethod.Windows)]
		public ImageDirectoryMethod ImageDirectory = ImageDirectoryMethod.Windows;

		[RegistryAttribute(DefaultValue = "images")]
		public string ImageDirectoryName;

		[RegistryAttribute]
		public string HtmlTemplate;

		[RegistryAttribute]
		public string WordTemplate;

		[RegistryAttribute]
		public string WordDocTemplate;

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.TreeView TreeView;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel ImagePanel;
		private System.Windows.Forms.ImageList toolBarImageList;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.ImageList TreeViewImageList;
		private System.Windows.Forms.MenuItem menuView;
		private System.Windows.Forms.StatusBar StatusBar;
		private System.Windows.Forms.StatusBarPanel StatusBarSize;
		private System.Windows.Forms.StatusBarPanel StatusBarHelpText;
		private TipControl Tip;
		private System.ComponentModel.IContainer components;
		private Solveto.Windows.Forms.HotKey HotKey;

		#endregion

		#region Construct & destruct

		/// <summary>
		/// Order matters. Controls exist only after InitializeComponent. Recorder must exist before
		/// ItemImage, InitializeObvaDex and RegistryExchange, which all use Recorder.Options.
		/// CaptureSound must be loaded before RegistryExchange hands it to the options. ItemImage
		/// must exist before OnSelectedItemChanged.
		/// </summary>
		public MainForm()
		{
			// Designer controls and image lists must exist before anything below touches them.
			InitializeComponent();
			// Commands are registered before the menus are shown; their update handlers read
			// Recorder and ItemImage, which are created further down.
			CreateCommands();
			Current = this;
			System.Reflection.Assembly a = typeof(MainForm).Assembly;
			System.IO.Stream s = a.GetManifestResourceStream(
				typeof(MainForm), "Icons.Toolbar.bmp");
			// Each bitmap strip is cut into images of the list's ImageSize, set in
			// InitializeComponent; magenta pixels become transparent.
			toolBarImageList.Images.AddStrip(Image.FromStream(s));

			s = a.GetManifestResourceStream(
				typeof(MainForm), "Icons.TreeView.bmp");
			TreeViewImageList.Images.AddStrip(Image.FromStream(s));
			// Without an output device CaptureSound stays null and capture sound is never offered.
			if (Sound.OutputDeviceCount > 0)
			{
				CaptureSound = Sound.FromManifestResource(a, typeof(MainForm), "shutter.wav");
				// Async lets the capture continue while the shutter sound plays.
				CaptureSound.Async = true;
			}

			InitializeRecorder();
			ItemImage = new CaptureItemPictureBox(Recorder.Options);
			ImagePanel.Controls.Add(ItemImage);

			InitializeObvaDex();
			// Loads the stored options, passing false for load rather than save.
			RegistryExchange(false);
			// Runs once by hand so the picture box, tip and edit command states match the empty
			// tree at startup.
			OnSelectedItemChanged();
			CreateHotKey();
			Tip.AddTip("TipStart");
		}

		/// <summary>
		/// Disposes the recorder before the designer components, and nulls it so WndProc stops
		/// forwarding messages.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (Recorder != null)
				{
					Recorder.Dispose();
					Recorder = null;
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuView = new System.Windows.Forms.MenuItem();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.toolBarImageList = new System.Windows.Forms.ImageList(this.components);
			this.TreeView = new System.Windows.Forms.TreeView();
			this.TreeViewImageList = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.ImagePanel = new System.Windows.Forms.Panel();
			this.StatusBar = new System.Windows.Forms.StatusBar();
			this.StatusBarSize = new System.Windows.Forms.StatusBarPanel();
			this.StatusBarHelpText = new System.Windows.Forms.StatusBarPanel();
			this.Tip = new DocMaker.TipControl();
			((System.ComponentModel.ISupportInitialize)(this.StatusBarSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StatusBarHelpText)).BeginInit();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuFile,
																					 this.menuEdit,
																					 this.menuView});
			this.mainMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mainMenu.RightToLeft")));
			// 
			// menuFile
			// 
			this.menuFile.Enabled = ((bool)(resources.GetObject("menuFile.Enabled")));
			this.menuFile.Index = 0;
			this.menuFile.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuFile.Shortcut")));
			this.menuFile.ShowShortcut = ((bool)(resources.GetObject("menuFile.ShowShortcut")));
			this.menuFile.Text = resources.GetString("menuFile.Text");
			this.menuFile.Visible = ((bool)(resources.GetObject("menuFile.Visible")));
			// 
			// menuEdit
			// 
			this.menuEdit.Enabled = ((bool)(resources.GetObject("menuEdit.Enabled")));
			this.menuEdit.Index = 1;
			this.menuEdit.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuEdit.Shortcut")));
			this.menuEdit.ShowShortcut = ((bool)(resources.GetObject("menuEdit.ShowShortcut")));
			this.menuEdit.Text = resources.GetString("menuEdit.Text");
			this.menuEdit.Visible = ((bool)(resources.GetObject("menuEdit.Visible")));
			// 
			// menuView
			// 
			this.menuView.Enabled = ((bool)(resources.GetObject("menuView.Enabled")));
			this.menuView.Index = 2;
			this.menuView.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuView.Shortcut")));
			this.menuView.ShowShortcut = ((bool)(resources.GetObject("menuView.ShowShortcut")));
			this.menuView.Text = resources.GetString("menuView.Text");
			this.menuView.Visible = ((bool)(resources.GetObject("menuView.Visible")));
			// 
			// toolBar
			// 
			this.toolBar.AccessibleDescription = resources.GetString("toolBar.AccessibleDescription");
			this.toolBar.AccessibleName = resources.GetString("toolBar.AccessibleName");
			this.toolBar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("toolBar.Anchor")));
			this.toolBar.Appearance = ((System.Windows.Forms.ToolBarAppearance)(resources.GetObject("toolBar.Appearance")));
			this.toolBar.AutoSize = ((bool)(resources.GetObject("toolBar.AutoSize")));
			this.toolBar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("toolBar.BackgroundImage")));
			this.toolBar.ButtonSize = ((System.Drawing.Size)(resources.GetObject("toolBar.ButtonSize")));
			this.toolBar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("toolBar.Dock")));
			this.toolBar.DropDownArrows = ((bool)(resources.GetObject("toolBar.DropDownArrows")));
			this.toolBar.Enabled = ((bool)(resources.GetObject("toolBar.Enabled")));
			this.toolBar.Font = ((System.Drawing.Font)(resources.GetObject("toolBar.Font")));
			this.toolBar.ImageList = this.toolBarImageList;
			this.toolBar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("toolBar.ImeMode")));
			this.toolBar.Location = ((System.Drawing.Point)(resources.GetObject("toolBar.Location")));
			this.toolBar.Name = "toolBar";
			this.toolBar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar.RightToLeft")));
			this.toolBar.ShowToolTips = ((bool)(resources.GetObject("toolBar.ShowToolTips")));
			this.toolBar.Size = ((System.Drawing.Size)(resources.GetObject("toolBar.Size")));
			this.toolBar.TabIndex = ((int)(resources.GetObject("toolBar.TabIndex")));
			this.toolBar.TextAlign = ((System.Windows.Forms.ToolBarTextAlign)(resources.GetObject("toolBar.TextAlign")));
			this.toolBar.Visible = ((bool)(resources.GetObject("toolBar.Visible")));
			this.toolBar.Wrappable = ((bool)(resources.GetObject("toolBar.Wrappable")));
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// toolBarImageList
			// 
			this.toolBarImageList.ImageSize = ((System.Drawing.Size)(resources.GetObject("toolBarImageList.ImageSize")));
			this.toolBarImageList.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// TreeView
			// 
			this.TreeView.AccessibleDescription = resources.GetString("TreeView.AccessibleDescription");
			this.TreeView.AccessibleName = resources.GetString("TreeView.AccessibleName");
			this.TreeView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("TreeView.Anchor")));
			this.TreeView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("TreeView.BackgroundImage")));
			this.TreeView.CheckBoxes = true;
			this.TreeView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("TreeView.Dock")));
			this.TreeView.Enabled = ((bool)(resources.GetObject("TreeView.Enabled")));
			this.TreeView.Font = ((System.Drawing.Font)(resources.GetObject("TreeView.Font")));
			this.TreeView.HideSelection = false;
			this.TreeView.ImageIndex = ((int)(resources.GetObject("TreeView.ImageIndex")));
			this.TreeView.ImageList = this.TreeViewImageList;
			this.TreeView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("TreeView.ImeMode")));
			this.TreeView.Indent = ((int)(resources.GetObject("TreeView.Indent")));
			this.TreeView.ItemHeight = ((int)(resources.GetObject("TreeView.ItemHeight")));
			this.TreeView.LabelEdit = true;
			this.TreeView.Location = ((System.Drawing.Point)(resources.GetObject("TreeView.Location")));
			this.TreeView.Name = "TreeView";
			this.TreeView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("TreeView.RightToLeft")));
			this.TreeView.SelectedImageIndex = ((int)(resources.GetObject("TreeView.SelectedImageIndex")));
			this.TreeView.Size = ((System.Drawing.Size)(resources.GetObject("TreeView.Size")));
			this.TreeView.TabIndex = ((int)(resources.GetObject("TreeView.TabIndex")));
			this.TreeView.Text = resources.GetString("TreeView.Text");
			this.TreeView.Visible = ((bool)(resources.GetObject("TreeView.Visible")));
			this.TreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
			// 
			// TreeViewImageList
			// 
			this.TreeViewImageList.ImageSize = ((System.Drawing.Size)(resources.GetObject("TreeViewImageList.ImageSize")));
			this.TreeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// splitter1
			// 
			this.splitter1.AccessibleDescription = resources.GetString("splitter1.AccessibleDescription");
			this.splitter1.AccessibleName = resources.GetString("splitter1.AccessibleName");
			this.splitter1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("splitter1.Anchor")));
			this.splitter1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("splitter1.BackgroundImage")));
			this.splitter1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("splitter1.Dock")));
			this.splitter1.Enabled = ((bool)(resources.GetObject("splitter1.Enabled")));
			this.splitter1.Font = ((System.Drawing.Font)(resources.GetObject("splitter1.Font")));
			this.splitter1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("splitter1.ImeMode")));
			this.splitter1.Location = ((System.Drawing.Point)(resources.GetObject("splitter1.Location")));
			this.splitter1.MinExtra = ((int)(resources.GetObject("splitter1.MinExtra")));
			this.splitter1.MinSize = ((int)(resources.GetObject("splitter1.MinSize")));
			this.splitter1.Name = "splitter1";
			this.splitter1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("splitter1.RightToLeft")));
			this.splitter1.Size = ((System.Drawing.Size)(resources.GetObject("splitter1.Size")));
			this.splitter1.TabIndex = ((int)(resources.GetObject("splitter1.TabIndex")));
			this.splitter1.TabStop = false;
			this.splitter1.Visible = ((bool)(resources.GetObject("splitter1.Visible")));
			// 
			// ImagePanel
			// 
			this.ImagePanel.AccessibleDescription = resources.GetString("ImagePanel.AccessibleDescription");
			this.ImagePanel.AccessibleName = resources.GetString("ImagePanel.AccessibleName");
			this.ImagePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("ImagePanel.Anchor")));
			this.ImagePanel.AutoScroll = ((bool)(resources.GetObject("ImagePanel.AutoScroll")));
			this.ImagePanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("ImagePanel.AutoScrollMargin")));
			this.ImagePanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("ImagePanel.AutoScrollMinSize")));
			this.ImagePanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("ImagePanel.BackgroundImage")));
			this.ImagePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ImagePanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("ImagePanel.Dock")));
			this.ImagePanel.Enabled = ((bool)(resources.GetObject("ImagePanel.Enabled")));
			this.ImagePanel.Font = ((System.Drawing.Font)(resources.GetObject("ImagePanel.Font")));
			this.ImagePanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("ImagePanel.ImeMode")));
			this.ImagePanel.Location = ((System.Drawing.Point)(resources.GetObject("ImagePanel.Location")));
			this.ImagePanel.Name = "ImagePanel";
			this.ImagePanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("ImagePanel.RightToLeft")));
			this.ImagePanel.Size = ((System.Drawing.Size)(resources.GetObject("ImagePanel.Size")));
			this.ImagePanel.TabIndex = ((int)(resources.GetObject("ImagePanel.TabIndex")));
			this.ImagePanel.Text = resources.GetString("ImagePanel.Text");
			this.ImagePanel.Visible = ((bool)(resources.GetObject("ImagePanel.Visible")));
			// 
			// StatusBar
			// 
			this.StatusBar.AccessibleDescription = resources.GetString("StatusBar.AccessibleDescription");
			this.StatusBar.AccessibleName = resources.GetString("StatusBar.AccessibleName");
			this.StatusBar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("StatusBar.Anchor")));
			this.StatusBar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("StatusBar.BackgroundImage")));
			this.StatusBar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("StatusBar.Dock")));
			this.StatusBar.Enabled = ((bool)(resources.GetObject("StatusBar.Enabled")));
			this.StatusBar.Font = ((System.Drawing.Font)(resources.GetObject("StatusBar.Font")));
			this.StatusBar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("StatusBar.ImeMode")));
			this.StatusBar.Location = ((System.Drawing.Point)(resources.GetObject("StatusBar.Location")));
			this.StatusBar.Name = "StatusBar";
			this.StatusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.StatusBarSize,
																						 this.StatusBarHelpText});
			this.StatusBar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("StatusBar.RightToLeft")));
			this.StatusBar.ShowPanels = true;
			this.StatusBar.Size = ((System.Drawing.Size)(resources.GetObject("StatusBar.Size")));
			this.StatusBar.TabIndex = ((int)(resources.GetObject("StatusBar.TabIndex")));
			this.StatusBar.Text = resources.GetString("StatusBar.Text");
			this.StatusBar.Visible = ((bool)(resources.GetObject("StatusBar.Visible")));
			// 
			// StatusBarSize
			// 
			this.StatusBarSize.Alignment = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("StatusBarSize.Alignment")));
			this.StatusBarSize.Icon = ((System.Drawing.Icon)(resources.GetObject("StatusBarSize.Icon")));
			this.StatusBarSize.MinWidth = ((int)(resources.GetObject("StatusBarSize.MinWidth")));
			this.StatusBarSize.Text = resources.GetString("StatusBarSize.Text");
			this.StatusBarSize.ToolTipText = resources.GetString("StatusBarSize.ToolTipText");
			this.StatusBarSize.Width = ((int)(resources.GetObject("StatusBarSize.Width")));
			// 
			// StatusBarHelpText
			// 
			this.StatusBarHelpText.Alignment = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("StatusBarHelpText.Alignment")));
			this.StatusBarHelpText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.StatusBarHelpText.Icon = ((System.Drawing.Icon)(resources.GetObject("StatusBarHelpText.Icon")));
			this.StatusBarHelpText.MinWidth = ((int)(resources.GetObject("StatusBarHelpText.MinWidth")));
			this.StatusBarHelpText.Text = resources.GetString("StatusBarHelpText.Text");
			this.StatusBarHelpText.ToolTipText = resources.GetString("StatusBarHelpText.ToolTipText");
			this.StatusBarHelpText.Width = ((int)(resources.GetObject("StatusBarHelpText.Width")));
			// 
			// Tip
			// 
			this.Tip.AccessibleDescription = resources.GetString("Tip.AccessibleDescription");
			this.Tip.AccessibleName = resources.GetString("Tip.AccessibleName");
			this.Tip.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("Tip.Anchor")));
			this.Tip.AutoScroll = ((bool)(resources.GetObject("Tip.AutoScroll")));
			this.Tip.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("Tip.AutoScrollMargin")));
			this.Tip.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("Tip.AutoScrollMinSize")));
			this.Tip.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Tip.BackgroundImage")));
			this.Tip.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("Tip.Dock")));
			this.Tip.Enabled = ((bool)(resources.GetObject("Tip.Enabled")));
			this.Tip.Font = ((System.Drawing.Font)(resources.GetObject("Tip.Font")));
			this.Tip.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("Tip.ImeMode")));
			this.Tip.Location = ((System.Drawing.Point)(resources.GetObject("Tip.Location")));
			this.Tip.Name = "Tip";
			this.Tip.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("Tip.RightToLeft")));
			this.Tip.Size = ((System.Drawing.Size)(resources.GetObject("Tip.Size")));
			this.Tip.TabIndex = ((int)(resources.GetObject("Tip.TabIndex")));
			this.Tip.Visible = ((bool)(resources.GetObject("Tip.Visible")));
			// 
			// MainForm
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this.Tip);
			this.Controls.Add(this.ImagePanel);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.TreeView);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.StatusBar);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.Menu = this.mainMenu;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "MainForm";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Activated += new System.EventHandler(this.StopRecord);
			((System.ComponentModel.ISupportInitialize)(this.StatusBarSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.StatusBarHelpText)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region System overrides

		/// <summary>
		/// Windows Forms and the clipboard require a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application2.Run(new MainForm());
		}

		/// <summary>
		/// Every window message goes to the capture options first, paired with WndProcForm set in
		/// InitializeRecorder; the null check covers messages arriving before the recorder exists
		/// or after disposal.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (Recorder != null)
				Recorder.Options.WndProc(ref m);
			base.WndProc (ref m);
		}

		/// <summary>
		/// Sets up the registration state, form-state saving and help menu entries. The trial
		/// length is fourteen days and AllowTrial is passed the product version with seven days.
		/// </summary>
		void InitializeObvaDex()
		{
			BusyState.DefaultOwner = this;
			Application2.UserAppDataRegistryFormat = @"\{0}.{1}.{2}";
			Register.TrialExpireIn = TimeSpan.FromDays(14);
			Register.AllowTrial(Application2.ProductVersion, TimeSpan.FromDays(7));
			OfflineKey.AllowOfflineKey = true;
			Register.StateChanged += new EventHandler(OnRegisterStateChanged);
			// Called once directly so the watermark is correct at startup, not only after the
			// first StateChanged event.
			OnRegisterStateChanged(this, null);
			Register.AddHelpMenuItems(mainMenu, false);
			FormStateSaver.Add(this);
		}

		/// <summary>
		/// The recorder is built over the tree view, which it fills with items. An old
		/// accessibility library only produces a warning; recording setup continues either way.
		/// </summary>
		void InitializeRecorder()
		{
			Recorder = new DocMakerHook.Recorder(TreeView);
			TextGenerators.Initialize();
			Recorder.Options.WndProcForm = this;
			Recorder.RunningStateChanged += new EventHandler(OnRunningChanged);
			Version v = Accessible.GetFileVersion();
			if (v < MsaaMin)
			{
				MessageBox.Show(this, string.Format(
					Resources.GetString("MsaaTooOld"), 
					v.ToString(), Application2.Title),
					Application2.Title, MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
			}
			// Records the detected version for later application messages, whether or not it
			// passed the check.
			AppMessage.Versions["MSAA"] = v.ToString();
		}

		/// <summary>
		/// Passing false loads every RegistryAttribute field of this form and of Recorder.Options;
		/// passing true saves them. The sound and ImageStringFormat are then derived from the
		/// current values. Example: prefix "image" and 3 digits give "image{0:000}".
		/// </summary>
		public void RegistryExchange(bool fSave)
		{
			RegistryAttribute.Exchange(this, fSave);
			CaptureOptions o = Recorder.Options;
			RegistryAttribute.Exchange(o, fSave);
			if (PlaySoundOnCapture)
				o.CaptureSound = CaptureSound;
			else
				o.CaptureSound = null;
			ImageStringFormat = ImagePrefix + "{0:" + new String('0', ImageNumberDigits) + "}";
		}

		protected override void OnClosed(EventArgs e)
		{
			// Saves the options, including the advanced ImageNumber, before the form closes.
			RegistryExchange(true);
			base.OnClosed (e);
		}

		/// <summary>
		/// Registered copies get no watermark; otherwise the TrialWaterMark resource text is
		/// written into captured images.
		/// </summary>
		void OnRegisterStateChanged(object sender, EventArgs e)
		{
			if (Register.IsRegistered())
			{
				Recorder.Options.WaterMarkText = null;
			}
			else
			{
				Recorder.Options.WaterMarkText = Resources.GetString("TrialWaterMark");
			}
		}
		#endregion

		bool CheckFeature(bool forceValidateOnline,
			bool fNotRegistered, bool ifExpired)
		{
			return Register.CheckFeature(this, forceValidateOnline,
				fNotRegistered, ifExpired);
		}
		
		/// <summary>
		/// Default check used before Preview and Copy Image: no online validation forced, the
		/// not-registered case is checked and the expired case is not.
		/// </summary>
		public bool CheckFeature() { return CheckFeature(false, true, false); }

		public CaptureOptions CaptureOptions
		{
			get { return Recorder.Options; }
		}

		public bool HasSound
		{
			get { return CaptureSound != null; }
		}

		/// <summary>
		/// Returns a directory format for exported images: null for None or any unlisted value, "."
		/// for the document's directory, the user-chosen name, or a format with one placeholder for
		/// Windows.
		/// </summary>
		public string ImageSubDirFormat
		{
			get
			{
				switch (ImageDirectory)
				{
					case ImageDirectoryMethod.None:
						return null;

					case ImageDirectoryMethod.Document:
						return ".";

					case ImageDirectoryMethod.User:
						return ImageDirectoryName;

					case ImageDirectoryMethod.Windows:
						return "{0}.files";
				}
				return null;
			}
		}

		/// <summary>
		/// Under Increment the caller's step is ignored and ImageNumber is used and advanced;
		/// otherwise step itself is formatted. Example: Increment, 3 digits, ImageNumber 999, ext
		/// ".PNG" gives "image999.png" and resets ImageNumber to 1.
		/// </summary>
		public string GetImageFileName(int step, string ext)
		{
			if (ImageNumberingRule == ImageNumberingRule.Increment)
			{
				step = ImageNumber++;
				int max = 1;
				// Computes 10 to the power ImageNumberDigits, then the largest number that fits,
				// capped at ImageNumberMax.
				for (int i = 0; i < ImageNumberDigits; i++)
					max *= 10;
				max = Math.Min(max - 1, ImageNumberMax);
				if (ImageNumber > max)
				{
					ImageNumber = 1;
				}
			}
			if (ImageExtLowerCase)
			{
				ext = ext.ToLower();
			}
			return String.Format(ImageStringFormat, step) + ext;
		}

		/// <summary>
		/// Split on commas without trimming, so a stored " B" does not match "B" in
		/// IsResizeByProperty; the setter joins with bare commas to keep that form.
		/// </summary>
		public string[] ResizeByPropertyFormatArray
		{
			get { return ResizeByPropertyFormats.Split(','); }
			set { ResizeByPropertyFormats = String.Join(",", value); }
		}

		/// <summary>
		/// Exact, case-sensitive match against the stored list.
		/// </summary>
		public bool IsResizeByProperty(string format)
		{
			return (Array.IndexOf(ResizeByPropertyFormatArray, format) >= 0);
		}

		/// <summary>
		/// Returns Size.Empty whenever no resize is needed, so callers test for empty rather than
		/// compare sizes. Example: ResizeImage 50 on 800x600 gives 400x300; ResizeImage -640 on
		/// 800x600 gives scale 0.8 and 640x480.
		/// </summary>
		public Size GetResizedImageSize(Image img)
		{
			int r = this.ResizeImage;
			if (r == 0)
				return Size.Empty;
			int newWidth = img.Width;
			if (newWidth < this.ResizeImageMinWidth)
				return Size.Empty;
			double scale;
			if (r < 0)
			{
				// Negative setting: the absolute value is the target width, and the height follows
				// the same ratio.
				scale = (double) -r / newWidth;
				newWidth = -r;
			}
			else
			{
				// Positive setting: a percentage applied to both sides; width uses integer
				// arithmetic, height is truncated after scaling.
				scale = (double) r / 100;
				newWidth = newWidth * r / 100;
			}
			// A result equal to the original width, such as 100 percent, counts as no resize.
			if (newWidth == img.Width)
				return Size.Empty;
			int newHeight = (int) (img.Height * scale);
			return new Size(newWidth, newHeight);
		}

		TreeNode SelectedNode
		{
			get { return TreeView.SelectedNode; }
		}

		public CaptureItem SelectedItem
		{
			get { return CaptureItem.ItemFromNode(SelectedNode); }
		}

		/// <summary>
		/// Returns the selected item's PrimaryChild when it has one, the item itself otherwise, and
		/// null when nothing is selected.
		/// </summary>
		CaptureItem SelectedPrimaryChild
		{
			get
			{
				CaptureItem item = SelectedItem;
				if (item == null)
					return item;
				CaptureItem child = item.PrimaryChild;
				return (child != null ? child : item);
			}
		}

		/// <summary>
		/// Item of the first root node, or null on an empty tree; the command update handlers use
		/// this to test whether any items exist.
		/// </summary>
		CaptureItem FirstItem
		{
			get
			{
				if (TreeView.Nodes.Count == 0)
					return null;
				return CaptureItem.ItemFromNode(TreeView.Nodes[0]);
			}
		}

		/// <summary>
		/// First root item if checked, otherwise the next checked item found by
		/// NextCheckedItemRecursive.
		/// </summary>
		CaptureItem FirstCheckedItem
		{
			get
			{
				if (TreeView.Nodes.Count == 0)
					return null;
				CaptureItem item = CaptureItem.ItemFromNode(TreeView.Nodes[0]);
				if (!item.Checked)
					item = item.NextCheckedItemRecursive;
				return item;
			}
		}

		/// <summary>
		/// Disposes the item of the last root node; does nothing on an empty tree.
		/// </summary>
		void DeleteLastItem()
		{
			int n = TreeView.Nodes.Count;
			if (n == 0)
				return;
			CaptureItem item = CaptureItem.ItemFromNode(TreeView.Nodes[n - 1]);
			item.Dispose();
		}

		/// <summary>
		/// msg is a resource name, not display text. Out-of-memory errors get their own message and
		/// then an attempt to reclaim memory; all other errors go to the shared error dialog.
		/// </summary>
		public void ShowError(string msg, Exception e)
		{
			msg = Resources.GetString(msg);
			if (e is OutOfMemoryException)
			{
				MessageBox.Show(this,
					string.Format(Resources.GetString("OutOfMemory"),
						msg, e.Message), Application2.Title,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Need to free up memory
				try
				{
					// Tries to free one unused image; only when none could be freed is the whole
					// last item deleted instead.
					int count = Recorder.Options.DisposeUnusedImages(1);
					if (count == 0)
					{
						DeleteLastItem();
					}

				}
				catch (Exception )
				{
				}

			}
			else
			{
				Application2.ShowError(this, msg, e);
			}
		}

		/// <summary>
		/// Runs on both start and stop but acts only on stop. It restores the window that
		/// StartRecord minimized or hid, reports the recorder's error, and shows at most one tip.
		/// </summary>
		void OnRunningChanged(object sender, EventArgs e)
		{
			bool running = Recorder.IsRunning;
			if (!running)
			{
				if (this.WindowState == FormWindowState.Minimized)
					this.WindowState = FormWindowState.Normal;
				if (!this.Visible)
					this.Visible = true;
				Exception ex = Recorder.LastException;
				if (ex != null)
				{
					// Cleared before the dialog so the same error is not reported again on a later
					// stop.
					Recorder.LastException = null;
					ShowError("AbortRecordByError", ex);
				}
				// The click-menu tip wins and clears both flags, so the slower-click tip is
				// dropped for this stop.
				if (Recorder.NeedClickMenu)
				{
					Tip.AddTip("TipNeedClickMenu");
					Recorder.NeedClickMenu = false;
					Recorder.NeedSlowerClick = false;
				}
				else if (Recorder.NeedSlowerClick)
				{
					Tip.AddTip("TipNeedSlowerClick");
					Recorder.NeedSlowerClick = false;
				}
			}
		}

		void ShowMessage(string resourceName, MessageBoxIcon icon)
		{
			MessageBox.Show(this, Resources.GetString(resourceName),
				Application2.Title, MessageBoxButtons.OK, icon);
		}

		/// <summary>
		/// Central refresh after any change to the selection or the selected item: updates the
		/// picture box, clears the tip and recomputes the edit command states.
		/// </summary>
		public void OnSelectedItemChanged()
		{
			CaptureItem item = SelectedItem;
			ItemImage.CaptureItem = item;
			Tip.AddTip(null);
			OnUpdateEditCommands(this, EventArgs.Empty);
		}

		/// <summary>
		/// Takes a resource name; null clears the help panel.
		/// </summary>
		public string StatusHelpTextName
		{
			set
			{
				StatusBarHelpText.Text = 
					value == null ? null : Resources.GetString(value);
			}
		}

		/// <summary>
		/// Example: a rectangle at (10, 20) sized 300 by 200 shows "(10, 20) 300 x 200".
		/// </summary>
		public Rectangle StatusRectangle
		{
			set
			{
				StatusBarSize.Text = 
					string.Format("({0}, {1}) {2} x {3}",
					value.Left, value.Top, value.Width, value.Height);
			}
		}

		void OnAfterSelect(object sender,
			System.Windows.Forms.TreeViewEventArgs e)
		{
			OnSelectedItemChanged();
		}

		void toolBar_ButtonClick(object sender, 
			System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
		}

		#region Hot key

		/// <summary>
		/// Hot key ids 0 to 3 match the four keys. OnHotKey switches on the key pressed, not on the
		/// id.
		/// </summary>
		private void CreateHotKey()
		{
			HotKey = new HotKey();
			HotKey.KeyPress += new HotKeyEventHandler(OnHotKey);
			AddHotKey(0, Keys.Pause);
			AddHotKey(1, Keys.Cancel);
			AddHotKey(2, Keys.PrintScreen);
			AddHotKey(3, Keys.Alt | Keys.PrintScreen);
		}

		/// <summary>
		/// Loops until the key registers or the user picks anything but Retry in the error dialog;
		/// in that case the key stays unregistered and startup continues.
		/// </summary>
		private void AddHotKey(int id, Keys key)
		{
			for (;;)
			{
				try
				{
					HotKey.Add(id, key);
				}
				catch (Exception e)
				{
					if (Application2.ShowError(this, Resources.Format(
						"HotKeyError", key.ToString()), e, 
						MessageBoxButtons.RetryCancel)
						!= DialogResult.Retry)
						break;
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// Pause and Cancel toggle recording; the two PrintScreen keys take one capture through
		/// CaptureOptions.
		/// </summary>
		void OnHotKey(object sender, HotKeyEventArgs e)
		{
			switch (e.Keys)
			{
				case Keys.Cancel:
				case Keys.Pause:
					if (Recorder.IsRunning)
					{
						StopRecord(sender, e);
					}
					else
					{
						// Passes whether this form was active as the recorder's IgnoreNextStopKey
						// flag.
						StartRecord(Form.ActiveForm == this);
					}
					break;

				// The capture hot keys work only while not recording.
				case Keys.PrintScreen:
				case Keys.Alt | Keys.PrintScreen:
					if (!Recorder.IsRunning)
					{
						CaptureOptions.Capture();
					}
					break;
			}
		}
		#endregion
		#region Commands

		/// <summary>
		/// Keys under which each command is registered and later looked up for its enabled, checked
		/// and radio states.
		/// </summary>
		private enum CommandName
		{
			FileNew,
			FileExport,
			FilePreview,
			Options,
			SetupWordAddin,
			Exit,
			RecordStart,
			RecordStop,
			CopyCurrentImage,
			CopyText,
			DeleteAllUnusedImages,
			EditText,
			RevertText,
			ClearUserArea,
			CheckAllItems,
			UncheckAllItems,
			CheckAllFirstLevelItems,
			ShowAllCursors,
			HideAllCursors,
			ToggleCursor,
			ShowAllHilights,
			HideAllHilights,
			ToggleHilight,
			MaximizeAllImages,
			HideAllImages,
			ExtendTarget,
			ShrinkTarget,
			ExtendWindow,
			ShrinkWindow,
			CompositeImage,
			View100,
			View200,
			View400,
			ToggleViewShrinkToFit,
			ToggleViewControls,
		}

		/// <summary>
		/// The process-wide default manager, so every group and lookup here shares one registry.
		/// </summary>
		private Solveto.Windows.Forms.CommandManager CommandManager
		{
			get { return Solveto.Windows.Forms.CommandManager.Default; }
		}

		/// <summary>
		/// Registers the four command groups and then lays them out in the menus and toolbar; "-"
		/// entries are separators. Record Start, Stop and Options appear both in the File menu and
		/// on the toolbar.
		/// </summary>
		private void CreateCommands()
		{
			Solveto.Windows.Forms.CommandManager cm = CommandManager;
			cm.ResourceManager = Resources.ResourceManager;
			CreateFileCommands(cm);
			CreateRecordCommands(cm);
			CreateEditCommands(cm);
			CreateViewCommands(cm);
			cm.AddTo(this.menuFile, 
				CommandName.FileNew,
				"-",
				CommandName.FileExport,
				CommandName.FilePreview,
				"-",
				CommandName.RecordStart,
				CommandName.RecordStop,
				CommandName.Options,
				"-",
				CommandName.SetupWordAddin,
				"-",
				CommandName.Exit);

			MenuItem batchMenu = new MenuItem(Resources.GetString("EditBatch"));
			cm.AddTo(batchMenu,
				CommandName.CheckAllItems,
				CommandName.UncheckAllItems,
				CommandName.CheckAllFirstLevelItems,
				CommandName.ShowAllCursors,
				CommandName.HideAllCursors,
				CommandName.ShowAllHilights,
				CommandName.HideAllHilights,
				CommandName.MaximizeAllImages,
				CommandName.HideAllImages);
			cm.AddTo(this.menuEdit, 
				CommandName.CopyCurrentImage,
				CommandName.CopyText,
				CommandName.DeleteAllUnusedImages,
				"-",
				CommandName.EditText,
				CommandName.RevertText,
				"-",
				CommandName.ToggleCursor,
				CommandName.ToggleHilight,
				CommandName.ClearUserArea,
				"-",
				batchMenu);
			cm.AddTo(this.menuView,
				CommandName.ToggleViewShrinkToFit,
				CommandName.View100,
				CommandName.View200,
				CommandName.View400,
				"-",
				CommandName.ToggleViewControls);
			cm.AddTo(this.toolBar,
				CommandName.RecordStart,
				CommandName.RecordStop,
				CommandName.Options,
				"-",
				CommandName.ToggleCursor,
				CommandName.ToggleHilight,
				"-",
				CommandName.ExtendTarget,
				CommandName.ShrinkTarget,
				CommandName.ExtendWindow,
				CommandName.ShrinkWindow,
				"-",
				CommandName.CompositeImage);
		}

		/// <summary>
		/// The picture box is detached before the recorder clears its items, then the selection
		/// refresh disables commands that need items.
		/// </summary>
		void FileNew(object sender, EventArgs e)
		{
			ItemImage.CaptureItem = null;
			Recorder.Clear();
			OnSelectedItemChanged();
		}

		void FileExport(object sender, System.EventArgs e)
		{
			ExportForm.ShowExportForm(this, false);
		}

		void FilePreview(object sender, System.EventArgs e)
		{
			if (!CheckFeature())
				return;
			PreviewForm.ShowPreviewForm(this);
		}

		void DoOptions(object sender, System.EventArgs e)
		{
			OptionsForm.ShowOptionsForm(this);
		}

		public void SetupWordAddin(object sender, System.EventArgs e)
		{
			WordUtil.InstallStartup(this, "ClickRecMacros.dot");
		}

		void FileExit(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// New, Export and Preview are only enabled while the tree has at least one item.
		/// </summary>
		void OnUpdateFileCommands(object sender, System.EventArgs e)
		{
			bool fItems = (FirstItem != null);
			CommandManager[CommandName.FileNew].Enabled =
			CommandManager[CommandName.FileExport].Enabled =
			CommandManager[CommandName.FilePreview].Enabled =
				fItems;
		}

		private void CreateFileCommands(CommandManager cm)
		{
			// Every command in a group shares the group's update handler for its states.
			CommandGroup group = cm.Add(null,
				new EventHandler(OnUpdateFileCommands));

			group.Add(CommandName.FileNew, -1, new EventHandler(FileNew),
				null, Shortcut.CtrlN);
			group.Add(CommandName.FileExport, -1, new EventHandler(FileExport),
				null, Shortcut.CtrlS);
			group.Add(CommandName.FilePreview, -1, new EventHandler(FilePreview),
				null, Shortcut.None);

			// The non-negative numbers are given only to commands that are also placed on the
			// toolbar; the rest pass -1.
			group.Add(CommandName.Options, 2, new EventHandler(DoOptions),
				null, Shortcut.None);

			group.Add(CommandName.SetupWordAddin, -1, 
				new EventHandler(SetupWordAddin), null, Shortcut.None);
			group.Add(CommandName.Exit, -1, new EventHandler(FileExit),
				null, Shortcut.None);
		}
		#endregion
		#region Record commands

		void StartRecord(object sender, System.EventArgs e)
		{
			StartRecord(false);
		}

		/// <summary>
		/// Does nothing while already recording. The window action runs before Monitor.Refresh and
		/// Recorder.Start.
		/// </summary>
		void StartRecord(bool fIgnoreNextStopKey)
		{
			if (Recorder.IsRunning)
				return;
			switch (CaptureStartAction)
			{
				case CaptureStartAction.Minimize:
					WindowState = FormWindowState.Minimized;
					break;

				case CaptureStartAction.Hide:
					Visible = false;
					break;
			}
			Monitor.Refresh();
			Recorder.IgnoreNextStopKey = fIgnoreNextStopKey;
			Recorder.Start();
		}

		/// <summary>
		/// Also wired to the form's Activated event, so bringing this window forward stops a
		/// running recording.
		/// </summary>
		void StopRecord(object sender, System.EventArgs e)
		{
			if (!Recorder.IsRunning)
				return;
			Recorder.Stop();
		}

		/// <summary>
		/// Start shows as checked and disabled while recording; Stop is enabled only then.
		/// </summary>
		void OnUpdateRecordStatus(object sender, System.EventArgs e)
		{
			bool fRunning = Recorder.IsRunning;
			CommandManager[CommandName.RecordStart].Checked = fRunning;
			CommandManager[CommandName.RecordStart].Enabled = !fRunning;
			CommandManager[CommandName.RecordStop].Enabled = fRunning;
		}

		private void CreateRecordCommands(CommandManager cm)
		{
			CommandGroup group = cm.Add(null,
				new EventHandler(OnUpdateRecordStatus));

			group.Add(CommandName.RecordStart, 0, new EventHandler(StartRecord),
				null, Shortcut.None);
			group.Add(CommandName.RecordStop, 1, new EventHandler(StopRecord),
				null, Shortcut.None);
		}
		#endregion
		#region Edit commands

		/// <summary>
		/// The image is built from the item with the current options and disposed after being
		/// placed on the clipboard; the second argument asks that it stay there after exit.
		/// </summary>
		void CopyCurrentImage(object sender, System.EventArgs e)
		{
			if (!CheckFeature())
				return;
			CaptureItem item = SelectedItem;
			if (item == null)
				return;
			using (Image img = item.CreateImage(Recorder.Options))
			{
				if (img == null)
					return;
				NorneRio.Clipboard.SetDataObject(img, true);
			}
		}

		void CopyText(object sender, System.EventArgs e)
		{
			ExportForm.ShowExportForm(this, true);
		}

		void DeleteAllUnusedImages(object sender, System.EventArgs e)
		{
			Recorder.Options.DisposeUnusedImages();
		}

		void EditText(object sender, System.EventArgs e)
		{
			TreeNode node = TreeView.SelectedNode;
			if (node == null)
				return;
			node.BeginEdit();
		}

		/// <summary>
		/// Clearing UserText drops the user's edited label, then the tree node is refreshed to show
		/// the item's text again.
		/// </summary>
		void RevertText(object sender, System.EventArgs e)
		{
			TreeNode node = TreeView.SelectedNode;
			CaptureItem item = CaptureItem.ItemFromNode(node);
			if (item == null)
				return;
			item.UserText = null;
			item.RefreshTreeNode();
		}

		/// <summary>
		/// Works on the primary child when there is one, which is where the user area is checked
		/// and cleared.
		/// </summary>
		void ClearUserArea(object sender, System.EventArgs e)
		{
			CaptureItem item = SelectedPrimaryChild;
			if (item == null || !item.HasUserArea)
				return;
			item.ClearUserArea();
			OnSelectedItemChanged();
		}

		void CheckAllItems(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItemRecursive)
				item.Checked = true;
		}

		void UncheckAllItems(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItemRecursive)
				item.Checked = false;
		}

		/// <summary>
		/// Walks only the root level with NextItem, unlike the other batch commands, which use
		/// NextItemRecursive to reach children too.
		/// </summary>
		void CheckAllLevel1Items(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItem)
				item.Checked = true;
		}

		void ShowAllCursors(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItemRecursive)
				item.DrawMouseCursor = true;
			OnSelectedItemChanged();
		}

		void HideAllCursors(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItemRecursive)
				item.DrawMouseCursor = false;
			OnSelectedItemChanged();
		}

		void ShowAllHilights(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItemRecursive)
				item.HilightControl = true;
			OnSelectedItemChanged();
		}

		void HideAllHilights(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItemRecursive)
				item.HilightControl = false;
			OnSelectedItemChanged();
		}

		/// <summary>
		/// For each item: clear the user area, then call ExtendControl to extend the window until
		/// it returns false.
		/// </summary>
		void MaximizeAllImages(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItemRecursive)
			{
				item.ClearUserArea();
				while (item.ExtendControl(true, true, false))
					;
			}
			OnSelectedItemChanged();
		}

		/// <summary>
		/// Same walk as MaximizeAllImages, but shrinks the window until no step is left and keeps
		/// user areas.
		/// </summary>
		void HideAllImages(object sender, System.EventArgs e)
		{
			for (CaptureItem item = FirstItem; item != null; 
				item = item.NextItemRecursive)
			{
				while (item.ExtendControl(true, false, false))
					;
			}
			OnSelectedItemChanged();
		}

		void ToggleCursor(object sender, System.EventArgs e)
		{
			CaptureItem item = SelectedItem;
			if (item == null)
				return;
			item.DrawMouseCursor = !item.DrawMouseCursor;
			OnSelectedItemChanged();
		}

		void ToggleHilight(object sender, System.EventArgs e)
		{
			CaptureItem item = SelectedItem;
			if (item == null)
				return;
			item.HilightControl = !item.HilightControl;
			OnSelectedItemChanged();
		}

		/// <summary>
		/// fWindow chooses window or target, fExtend chooses grow or shrink. The view refreshes
		/// only when the item reports a change.
		/// </summary>
		void ExtendControl(bool fWindow, bool fExtend)
		{
			CaptureItem item = SelectedItem;
			if (item == null)
				return;
			if (item.ExtendControl(fWindow, fExtend, false))
				OnSelectedItemChanged();
		}

		void ExtendTarget(object sender, System.EventArgs e)
		{
			ExtendControl(false, true);
		}

		void ShrinkTarget(object sender, System.EventArgs e)
		{
			ExtendControl(false, false);
		}

		/// <summary>
		/// Returns true when there is nothing to clear or after clearing on OK; false only when the
		/// user cancels, which aborts the window resize.
		/// </summary>
		bool PromptClearUserArea()
		{
			CaptureItem item = SelectedItem;
			if (item == null || !item.HasUserArea)
				return true;
			if (MessageBox.Show(this, Resources.GetString(
				"PromptClearUserArea"), Application2.Title,
				MessageBoxButtons.OKCancel) != DialogResult.OK)
				return false;
			item.ClearUserArea();
			OnSelectedItemChanged();
			return true;
		}

		void ExtendWindow(object sender, System.EventArgs e)
		{
			if (!PromptClearUserArea())
				return;
			ExtendControl(true, true);
		}

		/// <summary>
		/// When the primary child draws over the previous item, Yes only turns that off and stops,
		/// No goes on to shrink the window, and Cancel does nothing.
		/// </summary>
		void ShrinkWindow(object sender, System.EventArgs e)
		{
			if (!PromptClearUserArea())
				return;
			CaptureItem item = SelectedPrimaryChild;
			if (item.DrawOverPrevItem)
			{
				DialogResult result = MessageBox.Show(this, 
					Resources.GetString("PromptShrinkWindow"),
					Application2.Title,
					MessageBoxButtons.YesNoCancel);
				switch (result)
				{
					case DialogResult.Yes:
						item.DrawOverPrevItem = false;
						OnSelectedItemChanged();
						return;

					case DialogResult.Cancel:
						return;
				}
			}
			ExtendControl(true, false);
		}
		
		private void CompositeImage(object sender, EventArgs e)
		{
			CompositeForm.ShowCompositeForm(this);
		}

		/// <summary>
		/// Called from OnSelectedItemChanged, because the edit group is registered without an
		/// update handler. The ExtendControl calls here pass a final true, unlike the handlers that
		/// actually resize.
		/// </summary>
		void OnUpdateEditCommands(object sender, System.EventArgs e)
		{
			bool fItems = (FirstItem != null);
			CaptureItem item = SelectedItem;
			bool fHasCurrentItem = (item != null);
			bool fHasUserArea = (item != null && item.HasUserArea);
			CommandManager cm = CommandManager;
			cm[CommandName.CopyCurrentImage].Enabled = 
			cm[CommandName.EditText].Enabled =
				fHasCurrentItem;
			cm[CommandName.RevertText].Enabled =
				(item != null && item.UserText != null);
			cm[CommandName.ClearUserArea].Enabled = fHasUserArea;
			cm[CommandName.CopyText].Enabled = 
			cm[CommandName.DeleteAllUnusedImages].Enabled = 
			cm[CommandName.CheckAllItems].Enabled =
			cm[CommandName.UncheckAllItems].Enabled =
			cm[CommandName.CheckAllFirstLevelItems].Enabled =
			cm[CommandName.ShowAllCursors].Enabled = 
			cm[CommandName.HideAllCursors].Enabled = 
			cm[CommandName.ShowAllHilights].Enabled = 
			cm[CommandName.HideAllHilights].Enabled = 
			cm[CommandName.MaximizeAllImages].Enabled = 
			cm[CommandName.HideAllImages].Enabled = 
				fItems;
			cm[CommandName.ToggleCursor].Enabled = fHasCurrentItem;
			cm[CommandName.ToggleCursor].Checked = 
				(item != null && item.DrawMouseCursor);
			cm[CommandName.ToggleHilight].Enabled = fHasCurrentItem;
			bool fHilight = (item != null && item.HilightControl);
			// Target extend and shrink need a highlighted control; ExtendWindow is also enabled
			// when a user area exists, since its handler first offers to clear it.
			cm[CommandName.ToggleHilight].Checked = (item == null ? false : fHilight);
			cm[CommandName.ExtendTarget].Enabled = 
				fHilight && item.ExtendControl(false, true, true);
			cm[CommandName.ShrinkTarget].Enabled = 
				fHilight && item.ExtendControl(false, false, true);
			cm[CommandName.ExtendWindow].Enabled = 
				(item != null && (fHasUserArea || item.ExtendControl(true, true, true)));
			cm[CommandName.ShrinkWindow].Enabled = 
				(item != null && item.ExtendControl(true, false, true));
			cm[CommandName.CompositeImage].Enabled = fHasCurrentItem;
		}

		private void CreateEditCommands(CommandManager cm)
		{
			CommandGroup group = cm.Add(null, null);

			group.Add(CommandName.CopyCurrentImage, -1, 
				new EventHandler(CopyCurrentImage), null, Shortcut.CtrlC);
			group.Add(CommandName.CopyText, -1,	new EventHandler(CopyText),
				null, Shortcut.CtrlShiftC);
			group.Add(CommandName.DeleteAllUnusedImages, -1,
				new EventHandler(DeleteAllUnusedImages), null, Shortcut.None);
			group.Add(CommandName.EditText, -1,	new EventHandler(EditText),
				null, Shortcut.F2);
			group.Add(CommandName.RevertText, -1, 
				new EventHandler(RevertText), null, Shortcut.None);
			group.Add(CommandName.ClearUserArea, -1, 
				new EventHandler(ClearUserArea), null, Shortcut.CtrlR);

			group.Add(CommandName.CheckAllItems, -1, 
				new EventHandler(CheckAllItems), null, Shortcut.None);
			group.Add(CommandName.UncheckAllItems, -1, 
				new EventHandler(UncheckAllItems), null, Shortcut.None);
			group.Add(CommandName.CheckAllFirstLevelItems, -1, 
				new EventHandler(CheckAllLevel1Items), null, Shortcut.None);
			group.Add(CommandName.ShowAllCursors, -1, 
				new EventHandler(ShowAllCursors), null, Shortcut.None);
			group.Add(CommandName.HideAllCursors, -1, 
				new EventHandler(HideAllCursors), null, Shortcut.None);
			group.Add(CommandName.ToggleCursor, 3, 
				new EventHandler(ToggleCursor), null, Shortcut.CtrlM);
			group.Add(CommandName.ShowAllHilights, -1, 
				new EventHandler(ShowAllHilights), null, Shortcut.None);
			group.Add(CommandName.HideAllHilights, -1, 
				new EventHandler(HideAllHilights), null, Shortcut.None);
			group.Add(CommandName.ToggleHilight, 4, 
				new EventHandler(ToggleHilight), null, Shortcut.CtrlH);
			group.Add(CommandName.MaximizeAllImages, -1, 
				new EventHandler(MaximizeAllImages), null, Shortcut.None);
			group.Add(CommandName.HideAllImages, -1, 
				new EventHandler(HideAllImages), null, Shortcut.None);

			group.Add(CommandName.ExtendTarget, 5, 
				new EventHandler(ExtendTarget), null, Shortcut.None);
			group.Add(CommandName.ShrinkTarget, 6, 
				new EventHandler(ShrinkTarget), null, Shortcut.None);
			group.Add(CommandName.ExtendWindow, 7, 
				new EventHandler(ExtendWindow), null, Shortcut.None);
			group.Add(CommandName.ShrinkWindow, 8, 
				new EventHandler(ShrinkWindow), null, Shortcut.None);
			group.Add(CommandName.CompositeImage, 10, 
				new EventHandler(CompositeImage), null, Shortcut.None);
		}
		#endregion
		#region View commands

		void View100(object sender, EventArgs e)
		{
			ItemImage.ScaleImage = 1;
		}

		void View200(object sender, EventArgs e)
		{
			ItemImage.ScaleImage = 2;
		}

		void View400(object sender, EventArgs e)
		{
			ItemImage.ScaleImage = 4;
		}

		void ToggleViewShrinkToFit(object sender, EventArgs e)
		{
			ItemImage.ShrinkToFit = !ItemImage.ShrinkToFit;
		}

		void ToggleViewControls(object sender, EventArgs e)
		{
			ItemImage.ShowControls = !ItemImage.ShowControls;
		}

		/// <summary>
		/// Scales between the fixed steps still check one radio item. Example: 1.5 checks 100
		/// percent and 3 checks 200 percent.
		/// </summary>
		void OnUpdateViewMenus(object sender, EventArgs e)
		{
			CommandManager cm = CommandManager;
			double scale = ItemImage.ScaleImage;
			cm[CommandName.View100].RadioChecked = (scale < 2);
			cm[CommandName.View200].RadioChecked = (scale < 4 && scale >= 2);
			cm[CommandName.View400].RadioChecked = (scale >= 4);
			cm[CommandName.ToggleViewShrinkToFit].Checked = ItemImage.ShrinkToFit;
			cm[CommandName.ToggleViewControls].Checked = ItemImage.ShowControls;
		}

		private void CreateViewCommands(CommandManager cm)
		{
			CommandGroup group = cm.Add(null, 
				new EventHandler(OnUpdateViewMenus));

			group.Add(CommandName.View100, -1, 
				new EventHandler(View100), null, Shortcut.None);
			group.Add(CommandName.View200, -1, 
				new EventHandler(View200), null, Shortcut.None);
			group.Add(CommandName.View400, -1, 
				new EventHandler(View400), null, Shortcut.None);
			group.Add(CommandName.ToggleViewShrinkToFit, -1, 
				new EventHandler(ToggleViewShrinkToFit), null, Shortcut.None);
			group.Add(CommandName.ToggleViewControls, -1, 
				new EventHandler(ToggleViewControls), null, Shortcut.None);
		}
		#endregion

	} // class MainForm

} // namespace DocMaker
