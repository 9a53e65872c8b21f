using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DocMaker.Base;

namespace DocMakerHook
{
	/// <summary>
	/// The kind of a step. The six markers mirror the WinEvents EVENT_SYSTEM_MENUSTART ... DIALOGEND;
	/// the tree icon of a step is the image at this index of the TreeView strip.
	/// </summary>
	public enum CaptureItemType
	{
		MouseDown,
		MouseUp,
		MouseClick,
		MouseDoubleClick,
		Drag,
		Menu,
		MenuStart,
		MenuEnd,
		MenuPopupStart,
		MenuPopupEnd,
		DialogStart,
		DialogEnd,
	}

	/// <summary>Where TargetName came from.</summary>
	public enum CaptureMethod
	{
		None,
		Accessible,
		Window,
		Copy,
		DelayedAccessible,
	}

	/// <summary>None captures no mouse cursor with the screen.</summary>
	public enum ScreenCaptureMode
	{
		None,
		Normal,
	}

	/// <summary>
	/// One recorded step: a node of the Recorder's TreeView (its Tag is the item).
	/// </summary>
	public class CaptureItem
	{
		CaptureItemType captureType;
		TreeNode node;
		string userText;
		bool drawMouseCursor = true;
		bool hilightControl = true;
		bool drawOverPrevItem;
		int drawOverCount;
		Point mouseLocation;

		public CaptureItem(CaptureItemType type)
		{
			captureType = type;
			node = new TreeNode();
			node.Tag = this;
			node.Checked = true;
			CaptureOptions options = CaptureOptions.Current;
			if (options != null)
			{
				drawMouseCursor = options.DrawMouseCursor;
				hilightControl = options.HilightControl;
			}
		}

		public CaptureItemType CaptureType
		{
			get { return captureType; }
		}

		/// <summary>The Recorder turns a mouse-down into a click, double click or drag.</summary>
		internal void ChangeType(CaptureItemType type)
		{
			captureType = type;
			RefreshTreeNode();
		}

		public TreeNode TreeNode
		{
			get { return node; }
		}

		public static CaptureItem ItemFromNode(TreeNode node)
		{
			return node == null ? null : node.Tag as CaptureItem;
		}

		public Point MouseLocation
		{
			get { return mouseLocation; }
			set { mouseLocation = value; }
		}

		/// <summary>The node is in the tree.</summary>
		public bool IsAttached
		{
			get { return node.TreeView != null; }
		}

		public bool Checked
		{
			get { return node.Checked; }
			set { node.Checked = value; }
		}

		/// <summary>The user's label; null = the generated text.</summary>
		public string UserText
		{
			get { return userText; }
			set { userText = value; }
		}

		/// <summary>Marker and group sentences; null for other steps.</summary>
		public virtual string Name
		{
			get { return null; }
		}

		/// <summary>The sentence of a click, drag or key step.</summary>
		protected virtual string GeneratedText
		{
			get { return null; }
		}

		/// <summary>The exported caption: UserText if set, else the generated sentence.</summary>
		public string Text
		{
			get
			{
				if (userText != null)
				{
					return userText;
				}
				string s = Name;
				return s != null ? s : GeneratedText;
			}
		}

		public bool DrawMouseCursor
		{
			get { return drawMouseCursor; }
			set { drawMouseCursor = value; }
		}

		public bool HilightControl
		{
			get { return hilightControl; }
			set { hilightControl = value; }
		}

		/// <summary>The image is drawn over the image of the previous item (and DrawOverCount more).</summary>
		public bool DrawOverPrevItem
		{
			get { return drawOverPrevItem; }
			set { drawOverPrevItem = value; }
		}

		/// <summary>How many items before the previous one lie underneath too.</summary>
		public int DrawOverCount
		{
			get { return drawOverCount; }
			set { drawOverCount = Math.Max(value, 0); }
		}

		/// <summary>fDrawOver also turns DrawOverPrevItem on.</summary>
		public void AddDrawOverCount(int delta, bool fDrawOver)
		{
			DrawOverCount += delta;
			if (fDrawOver)
			{
				DrawOverPrevItem = true;
			}
		}

		public void MakeVisible()
		{
			node.EnsureVisible();
			if (node.TreeView != null)
			{
				node.TreeView.SelectedNode = node;
			}
		}

		#region Navigation
		public CaptureItem NextItem
		{
			get { return ItemFromNode(node.NextNode); }
		}

		public CaptureItem PrevItem
		{
			get { return ItemFromNode(node.PrevNode); }
		}

		public CaptureItem ParentItem
		{
			get { return ItemFromNode(node.Parent); }
		}

		/// <summary>Pre-order successor over the whole tree.</summary>
		public CaptureItem NextItemRecursive
		{
			get
			{
				if (node.Nodes.Count > 0)
				{
					return ItemFromNode(node.Nodes[0]);
				}
				for (TreeNode n = node; n != null; n = n.Parent)
				{
					if (n.NextNode != null)
					{
						return ItemFromNode(n.NextNode);
					}
				}
				return null;
			}
		}

		/// <summary>Pre-order predecessor over the whole tree.</summary>
		public CaptureItem PrevItemRecursive
		{
			get
			{
				TreeNode n = node.PrevNode;
				if (n == null)
				{
					return ItemFromNode(node.Parent);
				}
				while (n.Nodes.Count > 0)
				{
					n = n.Nodes[n.Nodes.Count - 1];
				}
				return ItemFromNode(n);
			}
		}

		public CaptureItem NextCheckedItemRecursive
		{
			get
			{
				CaptureItem item = NextItemRecursive;
				while (item != null && !item.Checked)
				{
					item = item.NextItemRecursive;
				}
				return item;
			}
		}

		/// <summary>The main child of a group item; null for other items.</summary>
		public virtual CaptureItem PrimaryChild
		{
			get { return null; }
		}

		/// <summary>The nearest earlier sibling of the type.</summary>
		public CaptureItem FindPrevItem(CaptureItemType type)
		{
			for (CaptureItem item = PrevItem; item != null; item = item.PrevItem)
			{
				if (item.CaptureType == type)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>Moves the sibling run first..last to the end of this item's children.</summary>
		public void MoveToChildren(CaptureItem first, CaptureItem last)
		{
			ArrayList list = new ArrayList();
			for (CaptureItem item = first; item != null; item = item.NextItem)
			{
				list.Add(item);
				if (item == last)
				{
					break;
				}
			}
			foreach (CaptureItem item in list)
			{
				MoveToChild(item);
			}
		}

		public void MoveToChild(CaptureItem item)
		{
			item.node.Remove();
			node.Nodes.Add(item.node);
			RefreshTreeNode();
		}
		#endregion

		/// <summary>Node text, icon (by CaptureType) and check box.</summary>
		public void RefreshTreeNode()
		{
			string text = Text;
			node.Text = text != null ? text : string.Empty;
			node.ImageIndex = node.SelectedImageIndex = (int)captureType;
		}

		public void RefreshTreeNodeToRoot()
		{
			for (CaptureItem item = this; item != null; item = item.ParentItem)
			{
				item.RefreshTreeNode();
			}
		}

		public virtual void AutoPlace()
		{
			RefreshTreeNode();
		}

		/// <summary>Removes the item, its children and its node from the tree.</summary>
		public virtual void Dispose()
		{
			while (node.Nodes.Count > 0)
			{
				ItemFromNode(node.Nodes[0]).Dispose();
			}
			node.Remove();
		}

		#region Image
		public virtual bool HasUserArea
		{
			get { return false; }
		}

		public virtual void ClearUserArea()
		{
		}

		public virtual bool ExtendControl(bool fWindow, bool fExtend, bool fTestOnly)
		{
			return false;
		}

		public virtual bool HasImage
		{
			get { return false; }
		}

		/// <summary>The item can draw its image under a later one.</summary>
		internal virtual bool CanDrawImage
		{
			get { return HasImage; }
		}

		public virtual bool DisposeImage()
		{
			return false;
		}

		public virtual bool Contains(CaptureItem item)
		{
			return false;
		}

		/// <summary>
		/// Draws the images of the previous items underneath this one (DrawOverPrevItem: the
		/// previous item and DrawOverCount more, oldest first).
		/// </summary>
		public virtual void DrawImage(ImageObjects imgobj, DeviceContext dc, bool fUnionArea)
		{
			if (!DrawOverPrevItem)
			{
				return;
			}
			ArrayList under = new ArrayList();
			for (CaptureItem item = PrevItemRecursive; item != null && under.Count <= DrawOverCount; item = item.PrevItemRecursive)
			{
				if (item.CanDrawImage && item.PrimaryChild == null)
				{
					under.Insert(0, item);
				}
			}
			foreach (CaptureItem item in under)
			{
				item.DrawImage(new ImageObjects(), dc, fUnionArea);
			}
		}

		public virtual ImageObjects CreateImageObjects(CaptureOptions options, bool fForPrint)
		{
			return null;
		}

		/// <summary>The image to copy or export (cropped to the user area); null when there is none.</summary>
		public Image CreateImage(CaptureOptions options)
		{
			ImageObjects imgobj = CreateImageObjects(options, true);
			return imgobj == null ? null : imgobj.Image;
		}
		#endregion
	}

	/// <summary>A group (Menu) made of a run of sibling items.</summary>
	public class CaptureGroupItem : CaptureItem
	{
		/// <summary>Inserts the group where first is and moves first..last under it.</summary>
		public CaptureGroupItem(CaptureItemType type, CaptureItem first, CaptureItem last) : base(type)
		{
			TreeNode at = first.TreeNode;
			TreeNodeCollection nodes = at.Parent != null ? at.Parent.Nodes : at.TreeView.Nodes;
			nodes.Insert(at.Index, TreeNode);
			Checked = first.Checked;
			MoveToChildren(first, last);
		}

		/// <summary>The last child with an image: the final state of the menu.</summary>
		public override CaptureItem PrimaryChild
		{
			get
			{
				for (int i = TreeNode.Nodes.Count - 1; i >= 0; i--)
				{
					CaptureItem item = ItemFromNode(TreeNode.Nodes[i]);
					if (item.HasImage)
					{
						return item;
					}
				}
				return null;
			}
		}

		public override string Name
		{
			get
			{
				CaptureControlItem item = PrimaryChild as CaptureControlItem;
				return item == null ? TextGenerator.Current.MenuStart()
					: TextGenerator.Current.Choose(item.TargetName, item.TargetParentName);
			}
		}

		public override bool HasUserArea
		{
			get { return PrimaryChild != null && PrimaryChild.HasUserArea; }
		}

		public override void ClearUserArea()
		{
			if (PrimaryChild != null)
			{
				PrimaryChild.ClearUserArea();
			}
		}

		public override bool ExtendControl(bool fWindow, bool fExtend, bool fTestOnly)
		{
			return PrimaryChild != null && PrimaryChild.ExtendControl(fWindow, fExtend, fTestOnly);
		}

		public override bool HasImage
		{
			get { return PrimaryChild != null; }
		}

		public override bool DisposeImage()
		{
			bool disposed = false;
			foreach (TreeNode n in TreeNode.Nodes)
			{
				disposed |= ItemFromNode(n).DisposeImage();
			}
			return disposed;
		}

		public override ImageObjects CreateImageObjects(CaptureOptions options, bool fForPrint)
		{
			return PrimaryChild == null ? null : PrimaryChild.CreateImageObjects(options, fForPrint);
		}
	}
}
