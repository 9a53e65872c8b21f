/*
 * Tests CommandManager.Default driving one set of commands from both a menu and a toolbar. The
 * constructor runs before each test. It builds two groups, the first with an update handler, and
 * places the commands on a File menu and a ToolBar. Click handlers add to clicks, and the update
 * handler counts its runs in updates. Toolbar clicks are raised through the protected
 * OnButtonClick by reflection.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Solveto.Windows.Forms;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	public class CommandTests
	{
		enum Cmd { Run, Stop, Zoom }

		class Texts : ResourceManager
		{
			/// <summary>
			/// Text is given only for Run, so Run shows "&amp;Run" while the other commands fall
			/// back to their enum names.
			/// </summary>
			public override string GetString(string name) { return name == "Run" ? "&Run" : null; }
		}

		// MainForm's way: a group per update handler, then the same commands on a menu and the toolbar.
		int clicks, updates;
		bool running;
		MenuItem menu = new MenuItem("File");
		ToolBar toolBar = new ToolBar();

		public CommandTests()
		{
			CommandManager cm = CommandManager.Default;
			cm.ResourceManager = new Texts();
			// This group's update handler sets Run's check and Stop's enabled state from running.
			CommandGroup group = cm.Add(null, new EventHandler(OnUpdate));
			// The second argument is the image index, so Stop's 1 shows on its button; Run adds 1
			// and Stop adds 10, so the count shows which one ran.
			group.Add(Cmd.Run, 0, new EventHandler(delegate { clicks++; }), null, Shortcut.CtrlR);
			group.Add(Cmd.Stop, 1, new EventHandler(delegate { clicks += 10; }), null, Shortcut.None);
			// Zoom sits in a group with no update handler, with image index -1.
			cm.Add(null, null).Add(Cmd.Zoom, -1, null, null, Shortcut.None);
			// The "-" adds a separator, so Stop is menu item 2 and Zoom is item 3.
			cm.AddTo(menu, Cmd.Run, "-", Cmd.Stop, Cmd.Zoom);
			cm.AddTo(toolBar, Cmd.Run, Cmd.Stop);
		}

		void OnUpdate(object sender, EventArgs e)
		{
			updates++;
			CommandManager.Default[Cmd.Run].Checked = running;
			CommandManager.Default[Cmd.Stop].Enabled = running;
		}

		void ClickButton(int index)
		{
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(toolBar, new object[] { new ToolBarButtonClickEventArgs(toolBar.Buttons[index]) });
		}

		[Fact]
		public void CommandRunsFromMenuAndToolbarWithTextAndImage()
		{
			menu.MenuItems[0].PerformClick();
			ClickButton(0);
			// The menu click and the button click on Run each add 1.
			Assert.Equal(2, clicks);
			Assert.Equal("&Run", menu.MenuItems[0].Text);
			Assert.Equal(Shortcut.CtrlR, menu.MenuItems[0].Shortcut);
			Assert.Equal("-", menu.MenuItems[1].Text);
			Assert.Equal("Stop", menu.MenuItems[2].Text);
			Assert.Equal("Run", toolBar.Buttons[0].ToolTipText);
			Assert.Equal(1, toolBar.Buttons[1].ImageIndex);
		}

		[Fact]
		public void StateShowsOnMenuAndToolbarAndDisabledCommandDoesNotRun()
		{
			CommandManager cm = CommandManager.Default;
			// State set on a command shows at once everywhere that command was added.
			cm[Cmd.Stop].Enabled = false;
			cm[Cmd.Run].Checked = true;
			cm[Cmd.Zoom].RadioChecked = true;
			Assert.False(menu.MenuItems[2].Enabled);
			Assert.False(toolBar.Buttons[1].Enabled);
			Assert.True(menu.MenuItems[0].Checked);
			Assert.True(toolBar.Buttons[0].Pushed);
			Assert.True(menu.MenuItems[3].Checked && menu.MenuItems[3].RadioCheck);
			menu.MenuItems[2].PerformClick();
			ClickButton(1);
			// Neither click reaches the disabled Stop, which would add 10.
			Assert.Equal(0, clicks);
		}

		[Fact]
		public void UpdateHandlerRunsBeforeMenuOpens()
		{
			running = true;
			// Opening the menu runs the group's update handler exactly once before the items show.
			typeof(MenuItem).GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(menu, new object[] { EventArgs.Empty });
			Assert.Equal(1, updates);
			Assert.True(menu.MenuItems[0].Checked);
			Assert.True(menu.MenuItems[2].Enabled);
		}

		[Fact]
		public void UpdateHandlerRunsWhileToolbarIsShown()
		{
			running = true;
			using (Form form = new Form())
			{
				form.Controls.Add(toolBar);
				// A 300 ms timer closes the form once it is shown, so the update handler has time
				// to run while the toolbar is visible.
				Timer timer = new Timer();
				timer.Interval = 300;
				timer.Tick += delegate { timer.Stop(); form.Close(); };
				form.Shown += delegate { timer.Start(); };
				Application.Run(form);
				timer.Dispose();
			}
			Assert.True(updates > 0);
			Assert.True(toolBar.Buttons[0].Pushed);
			Assert.True(toolBar.Buttons[1].Enabled);
		}
	}
}
