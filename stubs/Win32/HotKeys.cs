// Stand-in for user32 RegisterHotKey/UnregisterHotKey: XGrabKey on the X root window over an own connection.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

public static unsafe partial class Module
{
	const int WM_HOTKEY = 0x0312;
	const uint LockMask = 2, Mod2Mask = 0x10;	// CapsLock, NumLock
	static readonly uint[] lockVariants = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

	class HotKeyEntry { public IntPtr Window; public Control Control; public int Id; public uint Modifiers, Vk, Mask; public int Keycode; }

	static readonly List<HotKeyEntry> hotKeys = new List<HotKeyEntry>();
	static IntPtr hotKeyDisplay;
	static Thread hotKeyThread;
	static bool hotKeyError;
	static readonly X11.ErrorHandler hotKeyErrorHandler = OnHotKeyError;

	/// <summary>Grabs the key on the whole X display; WM_HOTKEY goes to the window hWnd (a Control)
	/// on its UI thread. In one process a later registration of the same key takes it over.</summary>
	public static int RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk)
	{
		uint keysym, mask = 0;
		switch (vk) {
		case 0x03: keysym = 0xff13; mask = 4; break;	// VK_CANCEL: Ctrl+Pause (Break)
		case 0x13: keysym = 0xff13; break;	// VK_PAUSE: Pause
		case 0x2c: keysym = 0xff61; break;	// VK_SNAPSHOT: Print
		default: return 0;
		}
		if ((fsModifiers & 1) != 0) mask |= 8;	// MOD_ALT: Mod1
		if ((fsModifiers & 2) != 0) mask |= 4;	// MOD_CONTROL: Control
		if ((fsModifiers & 4) != 0) mask |= 1;	// MOD_SHIFT: Shift
		if ((fsModifiers & 8) != 0) mask |= 0x40;	// MOD_WIN: Mod4
		Control control = Control.FromHandle(hWnd);
		lock (hotKeys) {
			if (control == null)
				return 0;
			if (hotKeyDisplay == IntPtr.Zero && (hotKeyDisplay = X11.XOpenDisplay(null)) == IntPtr.Zero)
				return 0;
			int keycode = X11.XKeysymToKeycode(hotKeyDisplay, (IntPtr)keysym);
			if (keycode == 0)
				return 0;
			UnregisterHotKey(hWnd, id);
			hotKeys.RemoveAll(e => e.Keycode == keycode && e.Mask == mask);
			IntPtr root = X11.XDefaultRootWindow(hotKeyDisplay);
			hotKeyError = false;
			lock (X11.Lock) {	// the error handler is the process's one: X11.Quiet swaps it too
				IntPtr old = X11.XSetErrorHandler(Marshal.GetFunctionPointerForDelegate(hotKeyErrorHandler));
				foreach (uint locks in lockVariants)
					X11.XGrabKey(hotKeyDisplay, keycode, mask | locks, root, false, 1, 1);
				X11.XSync(hotKeyDisplay, false);
				X11.XSetErrorHandler(old);
			}
			if (hotKeyError) {	// BadAccess: another client holds the key
				Ungrab(keycode, mask);
				return 0;
			}
			hotKeys.Add(new HotKeyEntry { Window = hWnd, Control = control, Id = id, Modifiers = fsModifiers, Vk = vk, Mask = mask, Keycode = keycode });
			if (hotKeyThread == null) {
				hotKeyThread = new Thread(ReadHotKeys);
				hotKeyThread.IsBackground = true;
				hotKeyThread.Start();
			}
		}
		return 1;
	}

	public static int UnregisterHotKey(IntPtr hWnd, int id)
	{
		lock (hotKeys) {
			HotKeyEntry entry = hotKeys.Find(e => e.Window == hWnd && e.Id == id);
			if (entry == null)
				return 0;
			hotKeys.Remove(entry);
			Ungrab(entry.Keycode, entry.Mask);
		}
		return 1;
	}

	static void Ungrab(int keycode, uint mask)
	{
		IntPtr root = X11.XDefaultRootWindow(hotKeyDisplay);
		foreach (uint locks in lockVariants)
			X11.XUngrabKey(hotKeyDisplay, keycode, mask | locks, root);
		X11.XSync(hotKeyDisplay, false);
	}

	static int OnHotKeyError(IntPtr display, IntPtr errorEvent)
	{
		if (display == hotKeyDisplay)
			hotKeyError = true;
		return 0;
	}

	/// <summary>Reads the grabbed key presses while any key is registered.</summary>
	static void ReadHotKeys()
	{
		IntPtr ev = Marshal.AllocHGlobal(24 * IntPtr.Size);	// XEvent
		try {
			for (;;) {
				lock (hotKeys) {
					if (hotKeys.Count == 0) {
						hotKeyThread = null;
						return;
					}
					while (X11.XPending(hotKeyDisplay) > 0) {
						X11.XNextEvent(hotKeyDisplay, ev);
						if (Marshal.ReadInt32(ev) != 2)	// KeyPress
							continue;
						uint state = (uint)Marshal.ReadInt32(ev, 8 * IntPtr.Size + 16) & 0x4d;	// Shift|Control|Mod1|Mod4
						int keycode = Marshal.ReadInt32(ev, 8 * IntPtr.Size + 20);
						HotKeyEntry entry = hotKeys.Find(e => e.Keycode == keycode && e.Mask == state);
						if (entry != null)
							PostHotKey(entry);
					}
				}
				Thread.Sleep(20);
			}
		} finally {
			Marshal.FreeHGlobal(ev);
		}
	}

	static void PostHotKey(HotKeyEntry entry)
	{
		IntPtr lParam = (IntPtr)((int)(entry.Vk << 16) | (int)entry.Modifiers);
		try {
			entry.Control.BeginInvoke((MethodInvoker)delegate {
				Message m = Message.Create(entry.Window, WM_HOTKEY, (IntPtr)entry.Id, lParam);
				entry.Control.WindowTarget.OnMessage(ref m);
			});
		} catch (InvalidOperationException) {
			// the window is gone
		}
	}
}

internal static partial class X11
{
	[DllImport(Lib)] public static extern int XGrabKey(IntPtr display, int keycode, uint modifiers, IntPtr grabWindow, bool ownerEvents, int pointerMode, int keyboardMode);
	[DllImport(Lib)] public static extern int XUngrabKey(IntPtr display, int keycode, uint modifiers, IntPtr grabWindow);
	[DllImport(Lib)] public static extern int XPending(IntPtr display);
	[DllImport(Lib)] public static extern int XNextEvent(IntPtr display, IntPtr ev);
}
