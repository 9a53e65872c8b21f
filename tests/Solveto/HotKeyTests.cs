/*
 * Checks HotKey on an X11 desktop. Registered keys must be caught globally while another window
 * holds the focus. Adding a key already grabbed by another X client must raise Win32Exception. Key
 * presses are sent with the xdotool command, and the message loop is pumped by hand until KeyPress
 * fires or five seconds pass.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Solveto.Windows.Forms;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	public class HotKeyTests
	{
		[Fact]
		public void KeyPressedInAnotherWindowRaisesKeyPress()
		{
			using (Form other = new Form())
			using (HotKey hotKey = new HotKey())
			{
				TextBox box = new TextBox();
				other.Controls.Add(box);
				other.Show();
				box.Focus();
				Keys pressed = Keys.None;
				hotKey.KeyPress += delegate(object sender, HotKeyEventArgs e) { pressed = e.Keys; };
				hotKey.Add(0, Keys.Pause);
				hotKey.Add(3, Keys.Alt | Keys.PrintScreen);
				Application.DoEvents();
				Process.Start("xdotool", "key Pause").WaitForExit();
				Stopwatch watch = Stopwatch.StartNew();
				while (pressed == Keys.None && watch.ElapsedMilliseconds < 5000)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				Assert.Equal(Keys.Pause, pressed);
				// The focused text box got nothing, so the hot key took the press.
				Assert.Equal("", box.Text);
				pressed = Keys.None;
				Process.Start("xdotool", "key alt+Print").WaitForExit();
				// The same wait as above runs again for the Alt combination.
				for (watch.Restart(); pressed == Keys.None && watch.ElapsedMilliseconds < 5000; System.Threading.Thread.Sleep(10))
					Application.DoEvents();
				Assert.Equal(Keys.Alt | Keys.PrintScreen, pressed);
			}
		}

		/// <summary>
		/// Raw Xlib calls give the test a display connection of its own, separate from HotKey's.
		/// </summary>
		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
		[DllImport("libX11.so.6")] static extern int XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libX11.so.6")] static extern int XGrabKey(IntPtr d, int keycode, uint mods, IntPtr w, bool owner, int pm, int km);
		[DllImport("libX11.so.6")] static extern int XSync(IntPtr display, bool discard);

		[Fact]
		public void KeyHeldByAnotherClientCannotBeAdded()
		{
			IntPtr display = XOpenDisplay(null);
			try
			{
				// The grab is made on the root window with no modifiers, and XSync makes sure it
				// reaches the server before HotKey tries its own.
				XGrabKey(display, XKeysymToKeycode(display, (IntPtr)0xff61), 0, XDefaultRootWindow(display), false, 1, 1);
				XSync(display, false);
				using (HotKey hotKey = new HotKey())
				{
					Assert.Throws<Win32Exception>(() => hotKey.Add(2, Keys.PrintScreen));
				}
			}
			finally
			{
				// Closing the display drops the grab even when the assertion fails.
				XCloseDisplay(display);
			}
		}
	}
}
