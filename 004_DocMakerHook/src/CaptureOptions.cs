using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using ObvaDex;

[assembly: InternalsVisibleTo("DocMaker.Tests")]

namespace DocMakerHook
{
	/// <summary>
	/// The capture settings (registry-persisted) and the state items and images share: the tree
	/// of items, the last pointer position, the delayed MSAA retries, the capture sound.
	/// </summary>
	public unsafe class CaptureOptions
	{
		private const uint FW_BOLD = 700;
		private const uint DT_CENTER_VCENTER_WORDBREAK = 0x15;

		static CaptureOptions current;

		[Registry(DefaultValue = ScreenCaptureMode.Normal)]
		public ScreenCaptureMode ScreenCaptureMode = ScreenCaptureMode.Normal;

		/// <summary>Initial cursor and highlight switches of new items.</summary>
		[Registry(DefaultValue = true)]
		public bool DrawMouseCursor = true;

		[Registry(DefaultValue = true)]
		public bool HilightControl = true;

		TreeView treeView;
		Form wndProcForm;
		NorneRio.Sound captureSound;
		string waterMarkText;
		Point lastMouseLocation;
		Queue delayed = new Queue();

		public CaptureOptions(TreeView treeView)
		{
			this.treeView = treeView;
			current = this;
		}

		/// <summary>The options in use.</summary>
		public static CaptureOptions Current
		{
			get { return current; }
		}

		public TreeView TreeView
		{
			get { return treeView; }
		}

		/// <summary>UI-thread target for the delayed work.</summary>
		public Form WndProcForm
		{
			get { return wndProcForm; }
			set { wndProcForm = value; }
		}

		/// <summary>Null = silent; else played per capture.</summary>
		public NorneRio.Sound CaptureSound
		{
			get { return captureSound; }
			set { captureSound = value; }
		}

		/// <summary>Drawn over every image while not null (unregistered copies).</summary>
		public string WaterMarkText
		{
			get { return waterMarkText; }
			set { waterMarkText = value; }
		}

		/// <summary>Last pointer position from the journal hook.</summary>
		public Point LastMouseLocation
		{
			get { return lastMouseLocation; }
			set { lastMouseLocation = value; }
		}

		public CaptureItem FirstItem
		{
			get { return treeView.Nodes.Count == 0 ? null : CaptureItem.ItemFromNode(treeView.Nodes[0]); }
		}

		/// <summary>Null when no item is checked.</summary>
		public CaptureItem FirstCheckedItem
		{
			get
			{
				CaptureItem item = FirstItem;
				if (item != null && !item.Checked)
				{
					item = item.NextCheckedItemRecursive;
				}
				return item;
			}
		}

		public CaptureItem SelectedItem
		{
			get { return CaptureItem.ItemFromNode(treeView.SelectedNode); }
		}

		/// <summary>Adds an item at the end of the tree and lets it place itself.</summary>
		internal void Add(CaptureItem item)
		{
			treeView.Nodes.Add(item.TreeNode);
			item.AutoPlace();
			item.TreeNode.EnsureVisible();
		}

		/// <summary>Draws WaterMarkText across the window rectangle.</summary>
		public void DrawWaterMark(DeviceContext dc, Rectangle windowRect)
		{
			if (waterMarkText == null)
			{
				return;
			}
			Rectangle rect = Rectangle.Intersect(windowRect, dc.AreaRectangle);
			void* font = Module.CreateFontW(Math.Max(Math.Min(rect.Height / 4, rect.Width / 8), 10), 0, 0, 0, (int)FW_BOLD, 0, 0, 0, 0, 0, 0, 0, 0, null);
			dc.DrawText(waterMarkText, rect, font, 0x808080, DT_CENTER_VCENTER_WORDBREAK);
			Module.DeleteObject(font);
		}

		/// <summary>Frees the images of up to max unchecked items; returns how many were freed.</summary>
		public int DisposeUnusedImages(int max)
		{
			int count = 0;
			for (CaptureItem item = FirstItem; item != null && count < max; item = item.NextItemRecursive)
			{
				if (!item.Checked && item.HasImage && item.DisposeImage())
				{
					count++;
				}
			}
			return count;
		}

		public int DisposeUnusedImages()
		{
			return DisposeUnusedImages(int.MaxValue);
		}

		/// <summary>Retries the item's MSAA data later on the UI thread.</summary>
		public void AddToDelayedProcess(CaptureControlItem item)
		{
			lock (delayed)
			{
				delayed.Enqueue(item);
			}
			if (wndProcForm != null && wndProcForm.IsHandleCreated)
			{
				wndProcForm.BeginInvoke(new MethodInvoker(ProcessDelayed));
			}
		}

		void ProcessDelayed()
		{
			for (;;)
			{
				CaptureControlItem item;
				lock (delayed)
				{
					if (delayed.Count == 0)
					{
						return;
					}
					item = (CaptureControlItem)delayed.Dequeue();
				}
				if (item.DelayedCaptureAccessibleInfo() && item.IsAttached)
				{
					item.RefreshTreeNodeToRoot();
				}
			}
		}

		/// <summary>Sees every main-form message: any retries still queued are run.</summary>
		public void WndProc(ref Message m)
		{
			if (delayed.Count > 0)
			{
				ProcessDelayed();
			}
		}

		/// <summary>One capture of the window under the pointer, without recording.</summary>
		public void Capture()
		{
			tagPOINT pt;
			if (Module.GetCursorPos(&pt) == 0)
			{
				return;
			}
			LastMouseLocation = new Point(pt.x, pt.y);
			CaptureControlItem item = new CaptureControlItem(CaptureItemType.MouseClick);
			item.Capture(this, Module.WindowFromPoint(pt), null, (uint)Environment.TickCount);
			Add(item);
			PlaySound();
		}

		internal void PlaySound()
		{
			if (captureSound != null)
			{
				captureSound.Play();
			}
		}
	}
}
