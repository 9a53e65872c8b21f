/*
 * Drives the main window end to end through the same entry points a user or the hot key hook would
 * reach. Each test first calls OwnRegistry.Enter and returns without checking anything when the
 * result is negative, then builds the window with Open. Private controls such as the tree, toolbar
 * and picture box are read by field name through Field. Menu entries are found by caption with
 * Item and fired with PerformClick, and hot keys go through the form's non-public OnHotKey
 * handler. Every test closes the form, and the settings test closes and reopens it to read back
 * what was stored.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DocMakerHook;
using Solveto.Windows.Forms;
using DocMaker.Tests.ObvaDex;
using Xunit;

namespace DocMaker.Tests.DocMaker
{
	/// <summary>
	/// The program's main window as Main builds it, each test in a registry of its own
	/// (OwnRegistry: a fresh trial, settings kept only there), driven through its menus.
	/// </summary>
	public class MainFormTests
	{
		/// <summary>
		/// Reads an instance field, public or not, declared on the object's runtime type. If the
		/// name is wrong, GetField yields null and the GetValue call throws, so a renamed field
		/// fails the test instead of passing.
		/// </summary>
		static T Field<T>(object o, string name)
		{
			return (T) o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		/// <summary>
		/// Looks only at the direct children of a menu and matches the caption exactly, ampersand
		/// included. A missing caption throws ArgumentException carrying the text, so the failure
		/// names the entry.
		/// </summary>
		static MenuItem Item(Menu menu, string text)
		{
			foreach (MenuItem m in menu.MenuItems)
				if (m.Text == text)
					return m;
			throw new ArgumentException(text);
		}

		static MainForm Open()
		{
			MainForm f = new MainForm();
			f.Show();
			// Pumps the queued show and layout messages, so visibility and sizes are real when the
			// test reads them.
			Application.DoEvents();
			return f;
		}

		static void HotKey(MainForm f, Keys key)
		{
			// Calls the private handler with a null sender and a HotKeyEventArgs for the key, as a
			// registered hot key would, then pumps messages so any work the handler queued
			// finishes.
			typeof(MainForm).GetMethod("OnHotKey", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(f, new object[] { null, new HotKeyEventArgs(key) });
			Application.DoEvents();
		}

		static TreeView Tree(MainForm f)
		{
			return Field<TreeView>(f, "TreeView");
		}

		[Fact]
		public void WindowOpensWithMenusToolbarTreeImageTipAndStatus()
		{
			// A negative result from Enter ends the test at once, with nothing checked.
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			MainForm f = Open();
			Menu.MenuItemCollection menus = f.Menu.MenuItems;
			Assert.Equal("&File", menus[0].Text);
			Assert.Equal("&New", menus[0].MenuItems[0].Text);
			Assert.Equal(Shortcut.CtrlN, menus[0].MenuItems[0].Shortcut);
			// Batch is expected as the last entry of the second top-level menu, and View as the
			// third menu, headed by Shrink to Fit.
			Assert.Equal("&Batch", menus[1].MenuItems[menus[1].MenuItems.Count - 1].Text);
			Assert.Equal("&Shrink to Fit", menus[2].MenuItems[0].Text);
			Assert.True(menus.Count > 3, "the Help menu");
			ToolBar bar = Field<ToolBar>(f, "toolBar");
			// Only the count and the last button's image slot are pinned here, not the meaning of
			// each button.
			Assert.Equal(13, bar.Buttons.Count);
			Assert.Equal(10, bar.Buttons[12].ImageIndex);
			Assert.Equal("Start Recording", bar.Buttons[0].ToolTipText);
			Assert.IsType<CaptureItemPictureBox>(Field<Panel>(f, "ImagePanel").Controls[0]);
			Assert.True(Tree(f).CheckBoxes);
			TipControl tip = Field<TipControl>(f, "Tip");
			Assert.True(tip.Visible);
			Assert.StartsWith("Click Start Recording", tip.Controls[0].Text);
			// Not registered: the trial watermark is stamped on the images.
			Assert.Equal("DocMaker Trial", f.CaptureOptions.WaterMarkText);
			f.Close();
		}

		[Fact]
		public void CaptureHotKeysAddStepsThatEditAndFileNewChange()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			MainForm f = Open();
			// The window under the pointer is captured: this one.
			f.Location = new System.Drawing.Point(Cursor.Position.X - 100, Cursor.Position.Y - 100);
			Application.DoEvents();
			// PrintScreen and Alt+PrintScreen each add one step, so the tree holds exactly two
			// nodes afterwards.
			HotKey(f, Keys.PrintScreen);
			HotKey(f, Keys.Alt | Keys.PrintScreen);
			TreeView tree = Tree(f);
			Assert.Equal(2, tree.Nodes.Count);
			// Selecting the second step loads its image into ItemImage, and its width at the
			// current zoom becomes the baseline for the zoom checks.
			tree.SelectedNode = tree.Nodes[1];
			CaptureItemPictureBox box = Field<CaptureItemPictureBox>(f, "ItemImage");
			int width = box.Width;
			Assert.True(width > 0);
			MenuItem view = f.Menu.MenuItems[2];
			Item(view, "&400%").PerformClick();
			// At 400% the box is four times the baseline, allowing up to 4 pixels less: a
			// 101-pixel baseline accepts 400 to 404.
			Assert.InRange(box.Width, 4 * width - 4, 4 * width);
			Item(view, "&Shrink to Fit").PerformClick();
			// Shrink to Fit must keep the box inside its parent's client area in both directions.
			Assert.True(box.Width <= box.Parent.ClientSize.Width && box.Height <= box.Parent.ClientSize.Height);
			// Shrink to Fit is clicked a second time before 100%, after which the width must match
			// the baseline exactly.
			Item(view, "&Shrink to Fit").PerformClick();
			Item(view, "&100%").PerformClick();
			Assert.Equal(width, box.Width);
			Menu.MenuItemCollection menus = f.Menu.MenuItems;
			MenuItem batch = menus[1].MenuItems[menus[1].MenuItems.Count - 1];
			Item(batch, "&Uncheck All Steps").PerformClick();
			Assert.False(tree.Nodes[0].Checked || tree.Nodes[1].Checked);
			Item(batch, "&Check All Steps").PerformClick();
			Assert.True(tree.Nodes[0].Checked && tree.Nodes[1].Checked);
			// File > New must empty the tree and leave the picture box zero pixels wide.
			Item(menus[0], "&New").PerformClick();
			Assert.Equal(0, tree.Nodes.Count);
			Assert.Equal(0, Field<CaptureItemPictureBox>(f, "ItemImage").Width);
			f.Close();
		}

		[Fact]
		public void RecordStartsFromTheMenuAndThePauseKeyStopsIt()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			MainForm f = Open();
			// Minimize (the default) needs a window manager; Hide works on a bare X server.
			f.CaptureStartAction = CaptureStartAction.Hide;
			Item(f.Menu.MenuItems[0], "&Start Recording").PerformClick();
			// With Hide chosen, starting hides the window. The Pause hot key then stops the
			// recorder and shows the window again.
			Assert.True(f.Recorder.IsRunning);
			Assert.False(f.Visible);
			HotKey(f, Keys.Pause);
			Assert.False(f.Recorder.IsRunning);
			Assert.True(f.Visible);
			f.Close();
		}

		[Fact]
		public void ViewSettingsAndOptionsAreKeptAfterARestart()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			MainForm f = Open();
			MenuItem view = f.Menu.MenuItems[2];
			Item(view, "&200%").PerformClick();
			Item(view, "Show &Controls").PerformClick();
			// The View menu's popup handler is raised by hand, as opening the menu would, before
			// its check marks are read.
			typeof(MenuItem).GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { EventArgs.Empty });
			Assert.True(Item(view, "&200%").Checked && !Item(view, "&100%").Checked);
			// The driver's delegate gets the dialog that opens while Options... is clicked inside
			// the using block. It fills prefix, digit count and start action, then presses the
			// accept button.
			using (new DialogDriver(delegate(Form dlg)
			{
				Field<TextBox>(dlg, "txtPrefix").Text = "shot";
				Field<NumericUpDown>(dlg, "numDigits").Value = 2;
				// Index 2 of the start-action list is what is later read back as
				// CaptureStartAction.Hide.
				Field<ComboBox>(dlg, "lstStartAction").SelectedIndex = 2;
				((Button) dlg.AcceptButton).PerformClick();
				return false;
			}))
				Item(f.Menu.MenuItems[0], "&Options...").PerformClick();
			// The file name joins the prefix, the number padded to the two digits set above, and
			// the extension in lower case: 7 and .PNG give shot07.png.
			Assert.Equal("shot07.png", f.GetImageFileName(7, ".PNG"));
			f.Close();

			// A fresh MainForm in the same registry must come up with the prefix, start action,
			// 200% zoom and Show Controls chosen before the close.
			f = Open();
			Assert.Equal("shot", f.ImagePrefix);
			Assert.Equal(CaptureStartAction.Hide, f.CaptureStartAction);
			CaptureItemPictureBox box = Field<CaptureItemPictureBox>(f, "ItemImage");
			Assert.Equal(2.0, box.ScaleImage);
			Assert.True(box.ShowControls);
			f.Close();
		}

		[Fact]
		public void OptionsOpenOnThePageTheWritersName()
		{
			if (OwnRegistry.Enter(GetType()) < 0)
				return;
			MainForm f = Open();
			// Set by the delegate when each dialog opens and read once ShowOptionsForm has
			// returned.
			string page = null;
			Func<Form, bool> look = delegate(Form dlg)
			{
				page = Field<TabControl>(dlg, "Tabs").SelectedTab.Text;
				dlg.Close();
				return false;
			};
			// The page can be named by a number or by an OptionsTabId member. 5 must land on HTML,
			// ImagesFolder on Image Folder, and -1 on General.
			using (new DialogDriver(look))
				OptionsForm.ShowOptionsForm(f, f, 5);
			Assert.Equal("HTML", page);
			using (new DialogDriver(look))
				OptionsForm.ShowOptionsForm(f, f, OptionsForm.OptionsTabId.ImagesFolder);
			Assert.Equal("Image Folder", page);
			using (new DialogDriver(look))
				OptionsForm.ShowOptionsForm(f, f, -1);
			Assert.Equal("General", page);
			f.Close();
		}
	}
}
