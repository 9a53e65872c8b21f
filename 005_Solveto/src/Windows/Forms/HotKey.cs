/*
 * Registers system-wide hot keys against the handle of a hidden control and reports them as
 * KeyPress events. Add turns the Alt, Control and Shift flags of a Keys value into the modifier
 * bits of RegisterHotKey and records the id. The window passes each WM_HOTKEY message to OnHotKey,
 * which rebuilds the Keys value. Dispose unregisters every recorded id before destroying the
 * window.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Solveto.Windows.Forms {
	public delegate void HotKeyEventHandler(object sender, HotKeyEventArgs e);

	public class HotKeyEventArgs : EventArgs {
		private Keys keys;

		public HotKeyEventArgs(Keys keys) {
			this.keys = keys;
		}

		/// <summary>押されたキー (修飾キーを含む)</summary>
		public Keys Keys {
			get { return keys; }
		}
	}

	/// <summary>
	/// システム全体のホットキー (RegisterHotKey)。登録したキーが押されると KeyPress が起きる。
	/// </summary>
	public class HotKey : IDisposable {
		private const int WM_HOTKEY = 0x0312;
		private const int MOD_ALT = 1, MOD_CONTROL = 2, MOD_SHIFT = 4;
		private const int ERROR_HOTKEY_ALREADY_REGISTERED = 1409;

		public event HotKeyEventHandler KeyPress;

		private HotKeyWindow window;
		private ArrayList ids = new ArrayList();

		public HotKey() {
			window = new HotKeyWindow(this);
		}

		/// <summary>キーを登録する。登録できなければ例外を投げる。</summary>
		public void Add(int id, Keys key) {
			uint mod = 0;
			if((key & Keys.Alt) != 0) mod |= MOD_ALT;
			if((key & Keys.Control) != 0) mod |= MOD_CONTROL;
			if((key & Keys.Shift) != 0) mod |= MOD_SHIFT;
			// Modifiers go into mod and only the key code is registered, so Control|Shift|F9
			// becomes mod 6 with the key F9.
			if(Module.RegisterHotKey(window.Handle, id, mod, (uint)(key & Keys.KeyCode)) == 0) {
				throw new Win32Exception(ERROR_HOTKEY_ALREADY_REGISTERED);
			}
			ids.Add(id);
		}

		public void Dispose() {
			foreach(int id in ids) Module.UnregisterHotKey(window.Handle, id);
			ids.Clear();
			window.Dispose();
		}

		private void OnHotKey(Message m) {
			int lParam = (int)m.LParam;
			// WM_HOTKEY carries the virtual key in the high word of lParam and the modifier bits
			// in the low word, so mod 6 with F9 gives Control|Shift|F9 back.
			Keys key = (Keys)((lParam >> 16) & 0xffff);
			if((lParam & MOD_ALT) != 0) key |= Keys.Alt;
			if((lParam & MOD_CONTROL) != 0) key |= Keys.Control;
			if((lParam & MOD_SHIFT) != 0) key |= Keys.Shift;
			if(KeyPress != null) KeyPress(this, new HotKeyEventArgs(key));
		}

		/// <summary>WM_HOTKEY を受ける見えないウィンドウ</summary>
		private class HotKeyWindow : Control {
			private HotKey owner;

			public HotKeyWindow(HotKey owner) {
				this.owner = owner;
				// The handle is created here so that Add can register against it at once.
				CreateHandle();
			}

			protected override void WndProc(ref Message m) {
				if(m.Msg == WM_HOTKEY) owner.OnHotKey(m);
				else base.WndProc(ref m);
			}
		}
	}
}
