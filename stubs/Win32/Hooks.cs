// Stand-in for the user32 hooks: the journal-record hook is fed by watching the X pointer on the UI thread; WinEvent hooks are accepted and never raised.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public delegate IntPtr HOOKPROC(int nCode, IntPtr wParam, IntPtr lParam);

public unsafe delegate void WINEVENTPROC(void* hWinEventHook, uint eventId, HWND__* hwnd, int idObject, int idChild, uint idEventThread, uint dwmsEventTime);

public static unsafe partial class Module
{
	sealed class JournalHook
	{
		public HOOKPROC Proc;
		public Timer Timer;
		public tagPOINT Position;
		public uint Buttons;
		public HWND__*[] Pressed = new HWND__*[3];
	}

	static readonly Dictionary<IntPtr, JournalHook> hooks = new Dictionary<IntPtr, JournalHook>();
	static long nextHook = 0x20000;

	/// <summary>WH_JOURNALRECORD (0) only: the procedure is called on this thread's message loop with a
	/// tagEVENTMSG for each pointer move and button change the X server reports (polled every 10 ms).</summary>
	public static void* SetWindowsHookExW(int idHook, HOOKPROC proc, void* hMod, uint threadId)
	{
		if (idHook != 0 || X11.Display == IntPtr.Zero) {
			return null;
		}
		JournalHook hook = new JournalHook();
		hook.Proc = proc;
		QueryPointer(out hook.Position, out hook.Buttons);
		hook.Timer = new Timer();
		hook.Timer.Interval = 10;
		hook.Timer.Tick += delegate { PollPointer(hook); };
		hook.Timer.Start();
		IntPtr h = (IntPtr)(nextHook += 4);
		hooks[h] = hook;
		return (void*)h;
	}

	public static int UnhookWindowsHookEx(void* hHook)
	{
		JournalHook hook;
		if (!hooks.TryGetValue((IntPtr)hHook, out hook)) {
			return 0;
		}
		hooks.Remove((IntPtr)hHook);
		hook.Timer.Dispose();
		return 1;
	}

	public static IntPtr CallNextHookEx(void* hHook, int nCode, IntPtr wParam, IntPtr lParam)
	{
		return IntPtr.Zero;
	}

	/// <summary>The pointer's position and its buttons (Button1Mask..Button3Mask) in one query.</summary>
	static bool QueryPointer(out tagPOINT pt, out uint buttons)
	{
		IntPtr root, child;
		int wx, wy;
		bool ok;
		lock (X11.Lock) {
			ok = X11.XQueryPointer(X11.Display, X11.Root, out root, out child, out pt.x, out pt.y, out wx, out wy, out buttons);
		}
		buttons &= 0x700;
		return ok;
	}

	static void PollPointer(JournalHook hook)
	{
		tagPOINT pt;
		uint buttons;
		if (!QueryPointer(out pt, out buttons)) {
			return;
		}
		if (pt.x != hook.Position.x || pt.y != hook.Position.y) {
			hook.Position = pt;
			Send(hook, 0x200, pt, WindowFromPoint(pt)); // WM_MOUSEMOVE
		}
		// left, middle, right: X buttons 1, 2, 3
		uint[] downs = { 0x201, 0x207, 0x204 };
		for (int i = 0; i < 3 && hooks.ContainsValue(hook); i++) {
			uint bit = 0x100u << i;
			if ((buttons & bit) != (hook.Buttons & bit)) {
				hook.Buttons ^= bit;
				// As X's implicit grab does, the release goes to the window that got the press,
				// even when that window has gone away or the pointer left it.
				if ((buttons & bit) != 0) {
					hook.Pressed[i] = WindowFromPoint(pt);
				}
				Send(hook, (buttons & bit) != 0 ? downs[i] : downs[i] + 1, pt, hook.Pressed[i]);
			}
		}
	}

	static void Send(JournalHook hook, uint message, tagPOINT pt, HWND__* hwnd)
	{
		tagEVENTMSG msg;
		msg.message = message;
		msg.paramL = (uint)pt.x;
		msg.paramH = (uint)pt.y;
		msg.time = (uint)Environment.TickCount;
		msg.hwnd = hwnd;
		hook.Proc(0, IntPtr.Zero, (IntPtr)(&msg)); // HC_ACTION
	}

	static long nextWinEventHook = 0x30000;

	/// <summary>Accepted; the X server has no such events, so the procedure is never called.</summary>
	public static void* SetWinEventHook(uint eventMin, uint eventMax, void* hmodWinEventProc, WINEVENTPROC proc, uint idProcess, uint idThread, uint flags)
	{
		return (void*)(IntPtr)(nextWinEventHook += 4);
	}

	public static int UnhookWinEvent(void* hWinEventHook)
	{
		return hWinEventHook != null ? 1 : 0;
	}
}
