/*
 * Lets menu items and toolbar buttons share commands. CommandManager.Add makes a CommandGroup,
 * whose Add registers each Command under its key, and AddTo then builds a MenuItem or
 * ToolBarButton for each key. Each command remembers every control made from it and pushes its
 * Enabled and Checked state into all of them on every change. Before a menu pops up, and on idle
 * for a shown toolbar, UpdateCommands calls the group handlers and then each command's own update
 * handler, which set that state; clicks come back through Command.OnClick.
 */
using System;
using System.Collections;
using System.Resources;
using System.Windows.Forms;

namespace Solveto.Windows.Forms {
	/// <summary>
	/// メニュー項目とツールバーボタンが共有するコマンド (テキスト、イメージ、クリック、状態)。
	/// </summary>
	public class Command {
		private string name;
		private string text;
		private int imageIndex;
		private EventHandler click;
		private EventHandler update;
		private Shortcut shortcut;
		/// <summary>
		/// This state is mirrored into every control made from the command. The setters below
		/// return early on an unchanged value, so update handlers may set them on every idle
		/// without touching the controls.
		/// </summary>
		private bool enabled = true;
		private bool fChecked = false;
		private bool radioChecked = false;
		private ArrayList menuItems = new ArrayList();
		private ArrayList buttons = new ArrayList();
		internal CommandGroup Group;

		/// <param name="text">表示テキスト。null ならば CommandManager の ResourceManager から name で引く</param>
		/// <param name="imageIndex">ツールバーの ImageList のイメージ番号 (-1 = イメージなし)</param>
		public Command(string name, string text, int imageIndex, EventHandler click, EventHandler update, Shortcut shortcut) {
			this.name = name;
			this.text = text;
			this.imageIndex = imageIndex;
			this.click = click;
			this.update = update;
			this.shortcut = shortcut;
		}

		public string Name {
			get { return name; }
		}

		public string Text {
			get { return text; }
		}

		public bool Enabled {
			get { return enabled; }
			set {
				if(enabled == value) return;
				enabled = value;
				Refresh();
			}
		}

		public bool Checked {
			get { return fChecked; }
			set {
				if(fChecked == value) return;
				fChecked = value;
				Refresh();
			}
		}

		public bool RadioChecked {
			get { return radioChecked; }
			set {
				if(radioChecked == value) return;
				radioChecked = value;
				Refresh();
			}
		}

		/// <summary>
		/// A menu item shows a plain check, or a dot with RadioCheck, for either state. A toolbar
		/// button has only Pushed, so both states look alike there.
		/// </summary>
		private void Refresh() {
			foreach(MenuItem item in menuItems) {
				item.Enabled = enabled;
				item.RadioCheck = radioChecked;
				item.Checked = fChecked || radioChecked;
			}
			foreach(ToolBarButton button in buttons) {
				button.Enabled = enabled;
				button.Pushed = fChecked || radioChecked;
			}
		}

		internal MenuItem CreateMenuItem(string text) {
			// Clicks go through OnClick, so a disabled command ignores them. Refresh then makes
			// the new item match the command's current state at once.
			MenuItem item = new MenuItem(text, new EventHandler(OnClick), shortcut);
			menuItems.Add(item);
			Refresh();
			return item;
		}

		internal ToolBarButton CreateButton(string text) {
			ToolBarButton button = new ToolBarButton();
			button.ImageIndex = imageIndex;
			// Mnemonic ampersands are dropped from the tooltip, so "&Open" shows "Open".
			button.ToolTipText = text.Replace("&", "");
			// The shared OnButtonClick reads the command back from Tag.
			button.Tag = this;
			buttons.Add(button);
			Refresh();
			return button;
		}

		internal void OnClick(object sender, EventArgs e) {
			if(enabled && click != null) click(sender, e);
		}

		internal void OnUpdate() {
			if(update != null) update(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// 一つの更新ハンドラで状態を更新するコマンドの組。
	/// </summary>
	public class CommandGroup {
		private CommandManager manager;
		private object name;
		private EventHandler update;

		internal CommandGroup(CommandManager manager, object name, EventHandler update) {
			this.manager = manager;
			this.name = name;
			this.update = update;
		}

		/// <param name="key">コマンドのキー。その名前がテキストのリソース名になる</param>
		public Command Add(object key, int imageIndex, EventHandler click, EventHandler update, Shortcut shortcut) {
			// Text is null, so GetText later looks up the resource named key.ToString().
			// Registering a key twice replaces the earlier command in Commands.
			Command cmd = new Command(key.ToString(), null, imageIndex, click, update, shortcut);
			cmd.Group = this;
			manager.Commands[key] = cmd;
			return cmd;
		}

		internal void OnUpdate() {
			if(update != null) update(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// コマンドを作り、メニューとツールバーに置き、メニューを開く前とツールバーを表示する前に
	/// 更新ハンドラを呼ぶ。
	/// </summary>
	public class CommandManager {
		/// <summary>
		/// Other instances keep their own command tables and resource managers, separate from this
		/// shared one.
		/// </summary>
		private static CommandManager defaultManager = new CommandManager();
		internal Hashtable Commands = new Hashtable();
		private ResourceManager resourceManager;

		public static CommandManager Default {
			get { return defaultManager; }
		}

		public ResourceManager ResourceManager {
			get { return resourceManager; }
			set { resourceManager = value; }
		}

		/// <summary>
		/// The manager keeps no list of groups; a group lives on through the Group field of the
		/// commands it adds.
		/// </summary>
		public CommandGroup Add(object name, EventHandler update) {
			return new CommandGroup(this, name, update);
		}

		public Command this[object key] {
			// An unregistered key gives null, so every key passed to AddTo must be registered
			// through CommandGroup.Add beforehand.
			get { return (Command)Commands[key]; }
		}

		/// <param name="items">コマンドのキー、Command、区切り "-"、または MenuItem</param>
		public void AddTo(Menu menu, params object[] items) {
			ArrayList list = new ArrayList();
			foreach(object item in items) {
				if("-".Equals(item)) {
					menu.MenuItems.Add("-");
				} else if(item is MenuItem) {
					menu.MenuItems.Add((MenuItem)item);
				} else {
					Command cmd = GetCommand(item);
					menu.MenuItems.Add(cmd.CreateMenuItem(GetText(cmd)));
					list.Add(cmd);
				}
			}
			// The handler captures only the commands placed by this call, and each call adds its
			// own handler, so a menu filled by two calls refreshes both lists on popup. Only a
			// MenuItem or ContextMenu gets this handler, so items added to any other Menu get no
			// updates.
			EventHandler popup = delegate { UpdateCommands(list); };
			if(menu is MenuItem) ((MenuItem)menu).Popup += popup;
			else if(menu is ContextMenu) ((ContextMenu)menu).Popup += popup;
		}

		/// <param name="items">コマンドのキー、Command、または区切り "-"</param>
		public void AddTo(ToolBar toolBar, params object[] items) {
			ArrayList list = new ArrayList();
			foreach(object item in items) {
				if("-".Equals(item)) {
					ToolBarButton separator = new ToolBarButton();
					separator.Style = ToolBarButtonStyle.Separator;
					toolBar.Buttons.Add(separator);
				} else {
					Command cmd = GetCommand(item);
					toolBar.Buttons.Add(cmd.CreateButton(GetText(cmd)));
					list.Add(cmd);
				}
			}
			// Removing first keeps a single OnButtonClick per toolbar however often AddTo is
			// called on it, since delegates for the same static method compare equal.
			toolBar.ButtonClick -= new ToolBarButtonClickEventHandler(OnButtonClick);
			toolBar.ButtonClick += new ToolBarButtonClickEventHandler(OnButtonClick);
			// ツールバーの状態はアイドル時に更新する (表示中のツールバーのみ)
			EventHandler idle = null;
			// Runs on every idle. It unhooks itself once the toolbar is disposed and skips
			// updating until the toolbar has a handle, so update handlers should be cheap.
			idle = delegate {
				if(toolBar.IsDisposed) Application.Idle -= idle;
				else if(toolBar.IsHandleCreated && !toolBar.InvokeRequired) UpdateCommands(list);
			};
			Application.Idle += idle;
		}

		private static void OnButtonClick(object sender, ToolBarButtonClickEventArgs e) {
			Command cmd = e.Button.Tag as Command;
			if(cmd != null) cmd.OnClick(e.Button, e);
		}

		private Command GetCommand(object item) {
			Command cmd = item as Command;
			return cmd != null ? cmd : this[item];
		}

		private string GetText(Command cmd) {
			string text = cmd.Text;
			// Text comes from the command, else from the resource named after it, else from the
			// name itself; key Save with no resource entry shows Save.
			if(text == null && resourceManager != null) text = resourceManager.GetString(cmd.Name);
			return text != null ? text : cmd.Name;
		}

		/// <summary>
		/// Each group's handler runs once, before any command's own handler, so command handlers
		/// can refine what the group set.
		/// </summary>
		private static void UpdateCommands(ArrayList commands) {
			ArrayList groups = new ArrayList();
			foreach(Command cmd in commands) {
				if(cmd.Group != null && !groups.Contains(cmd.Group)) {
					groups.Add(cmd.Group);
					cmd.Group.OnUpdate();
				}
			}
			foreach(Command cmd in commands) cmd.OnUpdate();
		}
	}
}
