// Stand-in for user32 GetAsyncKeyState: the key state from the X server's keymap (XQueryKeymap).
using System;
using System.Runtime.InteropServices;

public static unsafe partial class Module
{
	/// <summary>0x8000 while the key is down, else 0. Letters, digits and Space map to the X
	/// keysym of the same character; other keys (and no X server) read as up.</summary>
	public static short GetAsyncKeyState(int vKey)
	{
		bool mapped = vKey == 0x20 || (vKey >= 0x30 && vKey <= 0x39) || (vKey >= 0x41 && vKey <= 0x5A);
		IntPtr display = X11.Display;
		if (!mapped || display == IntPtr.Zero)
			return 0;
		byte[] keys = new byte[32];
		int code;
		lock (X11.Lock) {
			code = X11.XKeysymToKeycode(display, (IntPtr)char.ToLowerInvariant((char)vKey));
			X11.XQueryKeymap(display, keys);
		}
		if (code == 0 || (keys[code >> 3] & (1 << (code & 7))) == 0)
			return 0;
		return unchecked((short)0x8000);
	}
}

internal static partial class X11
{
	[DllImport(Lib)] public static extern int XQueryKeymap(IntPtr display, byte[] keys_return);
	[DllImport(Lib)] public static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
}
