using System;
using System.Windows.Forms;

namespace DocMakerHook
{
	/// <summary>Records the user's clicks into the tree.</summary>
	public class Recorder : IDisposable
	{
		CaptureOptions options;
		bool running;
		Exception lastException;
		bool needClickMenu;
		bool needSlowerClick;
		bool ignoreNextStopKey;

		public event EventHandler RunningStateChanged;

		public Recorder(TreeView treeView)
		{
			options = new CaptureOptions(treeView);
			treeView.AfterLabelEdit += new NodeLabelEditEventHandler(OnAfterLabelEdit);
		}

		public CaptureOptions Options
		{
			get { return options; }
		}

		public bool IsRunning
		{
			get { return running; }
		}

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

		public void Start()
		{
			if (running)
			{
				return;
			}
			running = true;
			OnRunningStateChanged();
		}

		public void Stop()
		{
			if (!running)
			{
				return;
			}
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
