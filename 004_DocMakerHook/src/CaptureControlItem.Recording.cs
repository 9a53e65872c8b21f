using System;
using System.Windows.Forms;
using DocMaker.Base;

namespace DocMakerHook
{
	public partial class CaptureControlItem
	{
		private const string StartMenuClass = "DV2ControlHost";

		/// <summary>The mouse button (0 left, 1 right, 2 middle).</summary>
		public int Button;

		/// <summary>The target name of a drag's start.</summary>
		public string DragFromName;

		/// <summary>Journal-record capture: the target is the window under the mouse location.</summary>
		public CaptureControlItem(CaptureItemType type) : base(type)
		{
			UseMouseLocation = true;
		}

		/// <summary>WinEvent capture: the target is the event's window.</summary>
		public CaptureControlItem(CaptureItemType type, bool fUseMouseLocation) : base(type)
		{
			UseMouseLocation = fUseMouseLocation;
		}

		/// <summary>
		/// Reads the MSAA path of the target (from the WinEvent's object, else from the mouse
		/// location) and names the target from it.
		/// </summary>
		unsafe void CaptureAccessibleInfo()
		{
			if (AccessibleWrapper == null)
			{
				AccessibleWrapper = UseMouseLocation ? Accessible.FromPoint(MouseLocation) : Accessible.FromWindow(Target.Handle);
			}
			CaptureAccessibleItems();
			AccessibleRole = AccessibleItems.Length > 0 ? (uint)AccessibleItems[0].Role : 0;
			Hilight = Target;
			TargetName = GenerateTargetName();
		}

		/// <summary>Adds the message box around the target, which MSAA does not name.</summary>
		void AddAccessibleItems()
		{
			ControlInfo window = Target.FindWindow();
			string text = window == null ? null : window.MessageBoxText;
			if (text != null)
			{
				AddAccessibleItem(new AccessibleItem(AccessibleItem.MsgBox, window.Text));
			}
		}

		internal uint EventTime
		{
			get { return Time; }
		}

		public bool IsStartMenu
		{
			get { return Window != null && Window.IsClassName(StartMenuClass, null, false); }
		}

		internal override bool CanDrawImage
		{
			get { return Window != null && HasImage; }
		}

		/// <summary>The sentence of a mouse step, from TextGenerator.</summary>
		protected override string GeneratedText
		{
			get
			{
				TextGenerator generator = TextGenerator.Current;
				switch (CaptureType)
				{
				case CaptureItemType.MouseDown:
					return generator.MouseDown(TargetName, TargetParentName, Button);
				case CaptureItemType.MouseUp:
					return generator.MouseUp(TargetName, TargetParentName, Button);
				case CaptureItemType.MouseClick:
					if (AccessibleRole == (uint)System.Windows.Forms.AccessibleRole.MenuItem)
					{
						return generator.MenuClick(TargetName, TargetParentName, Button);
					}
					return generator.Click(TargetName, TargetParentName, Button);
				case CaptureItemType.MouseDoubleClick:
					return generator.DoubleClick(TargetName, TargetParentName, Button);
				case CaptureItemType.Drag:
					return generator.Drag(DragFromName, TargetName);
				}
				return null;
			}
		}
	}
}
