using System;
using System.Drawing;
using System.Windows.Forms;

namespace DocMakerHook
{
	/// <summary>
	/// Records the user's clicks into the tree: a journal-record hook for the mouse and WinEvent
	/// hooks for menus and dialogs; a mouse-down and its mouse-up become one click, double click
	/// or drag.
	/// </summary>
	public unsafe class Recorder : IDisposable
	{
		private const int WH_JOURNALRECORD = 0;
		private const uint EVENT_SYSTEM_MENUSTART = 0x0004;
		private const uint EVENT_SYSTEM_DIALOGEND = 0x0011;
		private const uint WM_MOUSEMOVE = 0x0200;

		CaptureOptions options;
		bool running;
		Exception lastException;
		bool needClickMenu;
		bool needSlowerClick;
		bool ignoreNextStopKey;
		void* journalHook;
		void* winEventHook;
		HOOKPROC journalProc;
		WINEVENTPROC winEventProc;

		public event EventHandler RunningStateChanged;

		public Recorder(TreeView treeView)
		{
			options = new CaptureOptions(treeView);
			treeView.AfterLabelEdit += new NodeLabelEditEventHandler(OnAfterLabelEdit);
			treeView.AfterCheck += new TreeViewEventHandler(OnAfterCheck);
			journalProc = new HOOKPROC(JournalRecord);
			winEventProc = new WINEVENTPROC(WinEvent);
		}

		public CaptureOptions Options
		{
			get { return options; }
		}

		public bool IsRunning
		{
			get { return running; }
		}

		/// <summary>Set when hook processing aborted the recording.</summary>
		public Exception LastException
		{
			get { return lastException; }
			set { lastException = value; }
		}

		public bool NeedClickMenu
		{
			get { return needClickMenu; }
			set { needClickMenu = value; }
		}

		public bool NeedSlowerClick
		{
			get { return needSlowerClick; }
			set { needSlowerClick = value; }
		}

		/// <summary>The stop key is ignored once (the start key's own key-up); keys do not reach the journal hook on X.</summary>
		public bool IgnoreNextStopKey
		{
			get { return ignoreNextStopKey; }
			set { ignoreNextStopKey = value; }
		}

		/// <summary>An edited label becomes the item's UserText.</summary>
		void OnAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			CaptureItem item = CaptureItem.ItemFromNode(e.Node);
			if (item != null && e.Label != null)
			{
				item.UserText = e.Label;
			}
		}

		void OnAfterCheck(object sender, TreeViewEventArgs e)
		{
			CaptureItem item = CaptureItem.ItemFromNode(e.Node);
			if (item != null)
			{
				item.RefreshTreeNode();
			}
		}

		public void Start()
		{
			if (running)
			{
				return;
			}
			journalHook = Module.SetWindowsHookExW(WH_JOURNALRECORD, journalProc, null, 0);
			winEventHook = Module.SetWinEventHook(EVENT_SYSTEM_MENUSTART, EVENT_SYSTEM_DIALOGEND, null, winEventProc, 0, 0, 0);
			running = true;
			OnRunningStateChanged();
		}

		public void Stop()
		{
			if (!running)
			{
				return;
			}
			Module.UnhookWindowsHookEx(journalHook);
			Module.UnhookWinEvent(winEventHook);
			journalHook = winEventHook = null;
			running = false;
			OnRunningStateChanged();
		}

		void OnRunningStateChanged()
		{
			if (RunningStateChanged != null)
			{
				RunningStateChanged(this, EventArgs.Empty);
			}
		}

		CaptureControlItem LastItem
		{
			get
			{
				TreeNodeCollection nodes = options.TreeView.Nodes;
				return nodes.Count == 0 ? null : CaptureItem.ItemFromNode(nodes[nodes.Count - 1]) as CaptureControlItem;
			}
		}

		IntPtr JournalRecord(int code, IntPtr wParam, IntPtr lParam)
		{
			tagEVENTMSG* msg = (tagEVENTMSG*)lParam;
			try
			{
				if (code == 0)
				{
					options.LastMouseLocation = new Point((int)msg->paramL, (int)msg->paramH);
					// WM_LBUTTONDOWN 0x201, WM_RBUTTONDOWN 0x204, WM_MBUTTONDOWN 0x207; the up follows each
					if (msg->message > WM_MOUSEMOVE && msg->message <= 0x208)
					{
						int button = (int)(msg->message - 0x201) / 3;
						bool fDown = (msg->message - 0x201) % 3 == 0;
						CaptureControlItem item = new CaptureControlItem(fDown ? CaptureItemType.MouseDown : CaptureItemType.MouseUp);
						item.Button = button;
						item.MouseLocation = options.LastMouseLocation;
						item.Capture(msg);
						if (fDown || !Merge(item))
						{
							options.Add(item);
						}
						options.PlaySound();
					}
				}
			}
			catch (Exception ex)
			{
				lastException = ex;
				Stop();
			}
			return Module.CallNextHookEx(journalHook, code, wParam, lParam);
		}

		/// <summary>
		/// Merges a mouse-up into the mouse-down before it: moved beyond the drag size it is a drag
		/// (the up's image, named from both ends); on the same target a click (the down's image),
		/// and a click soon after a click on the same target makes a double click.
		/// </summary>
		bool Merge(CaptureControlItem up)
		{
			CaptureControlItem down = LastItem;
			if (down == null || down.CaptureType != CaptureItemType.MouseDown || down.Button != up.Button)
			{
				// A release right after a mouse step, with no press of its own: the press came
				// too fast to be captured.
				needSlowerClick |= down != null && down.CaptureType <= CaptureItemType.Drag;
				return false;
			}
			if (up.IsDeltaGreaterThanDrag(down))
			{
				up.DragFromName = down.TargetName;
				up.ChangeType(CaptureItemType.Drag);
				down.Dispose();
				options.Add(up);
				return true;
			}
			if (!up.IsSameTarget(down) && !up.IsSameTargetWindow(down))
			{
				return false;
			}
			up.Dispose();
			CaptureControlItem click = down.PrevItem as CaptureControlItem;
			if (click != null && click.CaptureType == CaptureItemType.MouseClick && click.Button == down.Button
				&& click.IsSameTarget(down) && !down.IsDeltaGreaterThanDoubleClick(click)
				&& down.EventTime - click.EventTime <= Module.GetDoubleClickTime())
			{
				down.Dispose();
				click.ChangeType(CaptureItemType.MouseDoubleClick);
			}
			else
			{
				down.ChangeType(CaptureItemType.MouseClick);
			}
			return true;
		}

		/// <summary>Menu and dialog markers (the X server raises none).</summary>
		void WinEvent(void* hook, uint eventId, HWND__* hwnd, int idObject, int idChild, uint thread, uint time)
		{
			CaptureItemType type;
			switch (eventId)
			{
			case EVENT_SYSTEM_MENUSTART: type = CaptureItemType.MenuStart; break;
			case 0x05: type = CaptureItemType.MenuEnd; break;
			case 0x06: type = CaptureItemType.MenuPopupStart; break;
			case 0x07: type = CaptureItemType.MenuPopupEnd; break;
			case 0x10: type = CaptureItemType.DialogStart; break;
			case EVENT_SYSTEM_DIALOGEND: type = CaptureItemType.DialogEnd; break;
			default: return;
			}
			try
			{
				// A menu that no mouse press or click opened (from the keyboard): its steps are missed.
				if (type == CaptureItemType.MenuStart && (LastItem == null || LastItem.CaptureType > CaptureItemType.Drag))
				{
					needClickMenu = true;
				}
				// The window of an end event has often gone already: the step goes on without its
				// accessible object, as a failed capture does.
				Accessible accessible = null;
				try
				{
					accessible = Accessible.FromEvent(hwnd, idObject, idChild);
				}
				catch (Exception)
				{
				}
				CaptureControlItem item = new CaptureControlItem(type, false);
				item.Capture(options, hwnd, accessible, time);
				options.Add(item);
			}
			catch (Exception ex)
			{
				lastException = ex;
				Stop();
			}
		}

		/// <summary>Disposes every item.</summary>
		public void Clear()
		{
			TreeNodeCollection nodes = options.TreeView.Nodes;
			while (nodes.Count > 0)
			{
				CaptureItem.ItemFromNode(nodes[nodes.Count - 1]).Dispose();
			}
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
