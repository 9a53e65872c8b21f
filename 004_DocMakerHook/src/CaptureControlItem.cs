/*
 * Captures a snapshot of the window control that an input event landed on, and later renders it as
 * an annotated image. Capture builds a ControlInfo for the window, optionally narrows it to the
 * child under the mouse, and gathers accessible info. If that query is refused during an
 * input-synchronous call, the item is queued so DelayedCaptureAccessibleInfo can retry it later.
 * Target, Window and Hilight share one control tree: ExtendControl widens or narrows Window and
 * Hilight, and DrawImage and CreateImageObjects paint from them. AutoPlace regroups menu items in
 * the capture sequence, and Name turns the capture type and target text into a phrase.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DocMaker.Base;
using Microsoft.VisualC;

namespace DocMakerHook
{
	public partial class CaptureControlItem : CaptureItem
	{
		/// <summary>
		/// GetSystemMetrics indices that IsDeltaGreaterThanDoubleClick and IsDeltaGreaterThanDrag
		/// pass to IsDeltaGreaterThanSM as the per-axis movement tolerance.
		/// </summary>
		private const int SM_CXDOUBLECLK = 36;
		private const int SM_CYDOUBLECLK = 37;
		private const int SM_CXDRAG = 68;
		private const int SM_CYDRAG = 69;
		/// <summary>
		/// GDI stock-object index selected before RoundRect and Circle, so the highlight is drawn
		/// as an outline and the captured pixels inside it are not filled.
		/// </summary>
		private const int HOLLOW_BRUSH = 5;
		/// <summary>
		/// HRESULT compared in Capture: when the accessible query throws with this code, the item
		/// is added to delayed processing instead of being finished with window text only.
		/// </summary>
		private const int RPC_E_CANTCALLOUT_ININPUTSYNCCALL = unchecked((int)0x8001010D);

		/// <summary>
		/// Set only when ScreenCaptureMode is not None; CursorBounds, DrawCursor and
		/// CreateImageObjects all check it for null.
		/// </summary>
		protected CursorCapture Cursor;
		/// <summary>
		/// Target is the control the event hit, Window is the control whose image is drawn, and
		/// Hilight is the control outlined; ExtendControl moves Window and Hilight along Target's
		/// parent and child chain.
		/// </summary>
		protected ControlInfo Target;
		protected ControlInfo Hilight;
		protected ControlInfo Window;
		protected uint Time;
		/// <summary>
		/// Bit field: 1 backs UseMouseLocation and 2 backs CaptureDesktop.
		/// </summary>
		protected int Flags;
		public CaptureMethod CaptureMethod;
		public Rectangle UserArea;
		protected Accessible AccessibleWrapper;
		public string TargetName;
		public string TargetParentName;
		public AccessibleItem[] AccessibleItems;
		public uint AccessibleRole;
		
		/// <summary>
		/// Only Target is disposed; Window and Hilight are just dropped, because they come from
		/// Target through CaptureImage, Parent or GetChild, or are Target itself.
		/// </summary>
		public override void Dispose() 
		{
			if (Target != null)
			{
				Target.Dispose();
			}
			Window = null;
			Target = null;
			Hilight = null;
			DisposeAccessible();
			base.Dispose();
		}

		protected bool UseMouseLocation
		{
			set
			{
				if (value)
				{
					// Sets or clears only bit 1, so CaptureDesktop is unaffected; for example
					// Flags 2 becomes 3 here.
					Flags |= 1;
				}
				else 
				{
					Flags &= ~1;
				}
			}
			get
			{
				return 0 != (Flags & 1);
			}
		}

		protected bool CaptureDesktop
		{
			set
			{
				if (value)
				{
					Flags |= 2;
				}
				else 
				{
					Flags &= ~2;
				}
			}
			get
			{
				return 0 != (Flags & 2);
			}
		}

		public override bool HasUserArea
		{
			get
			{
				return !UserArea.IsEmpty;
			}
		}

		public override void ClearUserArea()
		{
			UserArea = Rectangle.Empty;
		}
		
		/// <summary>
		/// Prefers a name built from AccessibleItems, which also fills TargetParentName; when that
		/// yields nothing, FinalizeTargetName falls back to the window text.
		/// </summary>
		protected string GenerateTargetName()
		{
			TextGenerator generator = DocMaker.Base.TextGenerator.Current;
			string targetName = null;
			if (AccessibleItems != null)
			{
				targetName = generator.GetTargetName(AccessibleItems, out TargetParentName);
				// This situation happens 
				// when the user clicks on a button using keyboard
				if (CaptureMethod == CaptureMethod.None)
				{
					CaptureMethod = CaptureMethod.Accessible;
				}
			}
			return FinalizeTargetName(targetName);
		}

		protected void FinalizeTargetName()
		{
			TargetName = FinalizeTargetName(TargetName);
		}

		/// <summary>
		/// A non-empty name is returned unchanged. Otherwise Target.Text is passed through the
		/// generator and CaptureMethod becomes Window; empty window text gives null and leaves
		/// CaptureMethod as it was.
		/// </summary>
		protected string FinalizeTargetName(string targetName)
		{
			if (targetName == null || targetName.Length == 0)
			{
				targetName = Target.Text;
				if (targetName != null && targetName.Length > 0)
				{
					targetName = DocMaker.Base.TextGenerator.Current.GetTargetName(targetName, 0, null);
					CaptureMethod = CaptureMethod.Window;
				}
				else
				{
					targetName = null;
				}
			}
			return targetName;
		}

		protected void DisposeAccessible()
		{
			if (AccessibleWrapper != null)
			{
				AccessibleWrapper.Dispose();
				AccessibleWrapper = null;
			}
		}

		/// <summary>
		/// Order matters: CaptureWindow runs before CaptureChild, and accessible info is read
		/// before ClipByParents and CaptureImage. The delayed-process registration happens last, so
		/// the queued item already has its image.
		/// </summary>
		public unsafe void Capture(HWND__* hWnd)
		{
			if (CaptureOptions.Current.ScreenCaptureMode != ScreenCaptureMode.None)
			{
				Cursor = CursorCapture.Capture();
			}
			Target = new ControlInfo(hWnd);
			Target.CaptureWindow(CaptureDesktop);
			
			if (UseMouseLocation)
			{
				// Relies on MouseLocation being set beforehand, as the options overload does.
				Target = Target.CaptureChild(MouseLocation);
			}
			
			bool fDelayedCapture = false;
	
			// bug 11236
			// bug 17358
			try
			{
				CaptureAccessibleInfo();
			}
			catch (Exception exc)
			{			
				if (Marshal.GetHRForException(exc) == RPC_E_CANTCALLOUT_ININPUTSYNCCALL)
				{
					fDelayedCapture = true;
				}
				// Any failure of the accessible query falls back to window-text naming and
				// highlights Target itself; only the specific HRESULT also marks the item for a
				// delayed retry.
				FinalizeTargetName();
				Hilight = Target;
			}
			
			// Cut windows for screen area by parent windows
			Target.ClipByParents();
			
			Window = Target.CaptureImage();
			if (Window != null)
			{
				// Top-most windows, menus, combo lists, the start menu, or a mouse-up on the start
				// button are flagged to draw over the previous item.
				if (Window.IsTopMost || Window.IsMenu || Window.IsComboBoxList || IsStartMenu || 
					(CaptureType == CaptureItemType.MouseUp && Target.IsStartButton))
				{
					DrawOverPrevItem = true;
				}
			}

			if (fDelayedCapture)
			{
				CaptureOptions.Current.AddToDelayedProcess(this);
			}
		}
		
		public unsafe void Capture(CaptureOptions options, HWND__* hWnd, 
			Accessible accessible, uint dwmsEventTime)
		{
			// Stores mouse position, accessible wrapper and event time before delegating;
			// exceptions are swallowed, so a failed capture leaves the item with whatever state
			// was reached.
			MouseLocation = options.LastMouseLocation;
			AccessibleWrapper = accessible;
			Time = dwmsEventTime;
			
			try
			{
				Capture(hWnd);
			}
			catch (Exception)
			{
			}
		}

		public unsafe void Capture(tagEVENTMSG * pmsg)
		{
			Time = pmsg->time;
			Capture(pmsg->hwnd);
		}

		/// <summary>
		/// Lets a MouseUp reuse the data of its preceding MouseDown. This only happens when both
		/// hit the same window and the pointer moved no more than the drag threshold. The
		/// AccessibleItems array is shared by reference with that item, and the cast assumes the
		/// found MouseDown is a CaptureControlItem.
		/// </summary>
		bool CopyAccessibleInfo()
		{
			if (CaptureType != CaptureItemType.MouseUp)
			{
				return false;
			}
			
			CaptureItem prevItem = FindPrevItem(CaptureItemType.MouseDown);
			
			if (prevItem == null)
			{
				return false;
			}

			// If different target window, do not copy
			if (!Target.IsSameWindow(((CaptureControlItem)prevItem).Target))
			{
				return false;
			}

			// With Mouse down, the user must have dragged
			if (IsDeltaGreaterThanDrag(prevItem))
			{
				return false;
			}

			Target = Target.CopyNonWindowFrom(((CaptureControlItem)prevItem).Target);
			
			Hilight = Target;
			
			AccessibleRole = ((CaptureControlItem)prevItem).AccessibleRole;
			AccessibleItems = ((CaptureControlItem)prevItem).AccessibleItems;
			TargetName = ((CaptureControlItem)prevItem).TargetName;
			TargetParentName = ((CaptureControlItem)prevItem).TargetParentName;
			
			DisposeAccessible();
			
			CaptureMethod = CaptureMethod.Copy;
			
			// The name changed, so a displayed tree node is refreshed up to the root.
			if (IsAttached)
			{
				RefreshTreeNodeToRoot();
			}
			
			return true;
		}

		//
		// Capture target and parent accessible info
		//
		void CaptureAccessibleItems()
		{
			AccessibleItems = AccessibleWrapper.Capture();
			AddAccessibleItems();
		}

		void AddAccessibleItem(AccessibleItem item)
		{
			AddAccessibleItem(-1, item);	
		}

		/// <summary>
		/// A negative index appends. For example, with length 3 and index 1 the new array has
		/// length 4: element 0 is copied, the item goes at 1, and old elements 1 and 2 move to 2
		/// and 3. A null or empty array becomes a one-element array and the index is ignored.
		/// </summary>
		void AddAccessibleItem(int index, AccessibleItem item)
		{
			if (AccessibleItems != null && AccessibleItems.Length > 0)
			{
				AccessibleItem[] items;
				
				int length = AccessibleItems.Length;
				
				if (index < 0)
				{
					index = length;
				}
				items = new AccessibleItem[length + 1];
				
				if (index > 0)
				{
					Array.Copy(AccessibleItems, 0, items, 0, index);
				}
				
				items[index] = item;
				
				if (index < length)
				{
					Array.Copy(AccessibleItems, index, items, index + 1, length - index);
				}
				
				AccessibleItems = items;
			}
			else
			{
				AccessibleItems = new AccessibleItem[1];
				AccessibleItems[0] = item;
			}
		}

		/// <summary>
		/// If there is no wrapper and the target window has vanished, falls back to copying from
		/// the MouseDown. Otherwise the query is retried; on failure the wrapper is released and
		/// the window text is used. On success, Accessible is relabelled DelayedAccessible.
		/// </summary>
		public bool DelayedCaptureAccessibleInfo()
		{
			if (AccessibleWrapper == null && !Target.IsStillVisible)
			{
				return CopyAccessibleInfo();
			}

			// bug 17358
			try
			{
				CaptureAccessibleInfo();
			}
			catch (Exception)
			{
				DisposeAccessible();
				FinalizeTargetName();
				return false;
			}

			if (CaptureMethod == CaptureMethod.Accessible)
			{
				CaptureMethod = CaptureMethod.DelayedAccessible;
			}

			return true;
		}

		//
		// Get length of the drag
		// 
		public bool IsDeltaGreaterThanSM(CaptureItem item, int smx, int smy)
		{
			// Takes the absolute per-axis distance between the two mouse locations and returns
			// true if either axis exceeds its metric. For example, (105,100) against (100,103)
			// with a tolerance of 4 gives dx 5, so the result is true.
			Size itemLocation = new Size(item.MouseLocation);			
			Point delta = MouseLocation - itemLocation;

			if (delta.X < 0)
			{
				delta.X = - delta.X;
			}
			if (delta.Y < 0)
			{
				delta.Y = - delta.Y;
			}
			return !(delta.X <= Module.GetSystemMetrics(smx) && delta.Y <= Module.GetSystemMetrics(smy));
		}

		public bool IsDeltaGreaterThanDrag(CaptureItem item)
		{
			return IsDeltaGreaterThanSM(item, SM_CXDRAG, SM_CYDRAG);
		}
		
		public bool IsDeltaGreaterThanDoubleClick(CaptureItem item)
		{
			return IsDeltaGreaterThanSM(item, SM_CXDOUBLECLK, SM_CYDOUBLECLK);
		}

		public bool IsClassName(string className)
		{
			return IsClassName(className, null, false);
		}

		public bool IsClassName(string className, string realClassName, bool fSearchParent)
		{
			return Target != null && Target.IsClassName(
				className, 
				realClassName, 
				fSearchParent);
		}
		
		public bool IsComboBoxList
		{
			get
			{
				return Target != null && Target.IsComboBoxList;
			}
		}

		public bool IsSameTargetWindow(CaptureControlItem item)
		{
			return Target.IsSameWindow(item.Target);
		}

		// Compare two windows if these are on the same place
		public bool IsSameTarget(CaptureControlItem item)
		{
			if (!IsSameTargetWindow(item))
			{
				return false;
			}
			
			string s1 = TargetName;
			string s2 = item.TargetName;
			
			return s1 != null && s2 != null && s1.CompareTo(s2) == 0;
		}

		/// <summary>
		/// For MenuEnd without a MenuStart, skips back over MouseUp items and, if a Menu group is
		/// reached, moves the items after it up to this one into it. With a MenuStart, skips back
		/// past MouseUp, popup and MenuStart items. A MouseDown or MouseClick found there becomes
		/// the start of a new Menu group, while an existing Menu group absorbs the items.
		/// </summary>
		public override void AutoPlace()
		{
			base.AutoPlace();

			CaptureItem prevItem;
			
			switch (CaptureType)
			{
			case CaptureItemType.MenuEnd:
				prevItem = FindPrevItem(CaptureItemType.MenuStart);
				if (prevItem == null)
				{
					prevItem = PrevItem;
					while (prevItem != null)
					{
						if (prevItem.CaptureType != CaptureItemType.MouseUp)
						{
							break;
						}
						prevItem = prevItem.PrevItem;
					}
					if (prevItem != null && prevItem.CaptureType == CaptureItemType.Menu)
					{
						prevItem.MoveToChildren(prevItem.NextItem, this);
					}
				}
				else // Move Menu under MenuStart.
				{
					prevItem = prevItem.PrevItem;
					while (prevItem != null
						&& (prevItem.CaptureType == CaptureItemType.MouseUp
						|| prevItem.CaptureType == CaptureItemType.MenuPopupStart
						|| prevItem.CaptureType == CaptureItemType.MenuPopupEnd
						|| prevItem.CaptureType == CaptureItemType.MenuStart))
					{
						prevItem = prevItem.PrevItem;
					}
					if (prevItem != null)
					{
						switch (prevItem.CaptureType)
						{
						case CaptureItemType.MouseDown:
						case CaptureItemType.MouseClick:
							new CaptureGroupItem(CaptureItemType.Menu, prevItem, this);
							break;
						case CaptureItemType.Menu:
							prevItem.MoveToChildren(prevItem.NextItem, this);
							break;
						}
					}
				}
				break;
			case CaptureItemType.MenuPopupEnd:
				prevItem = PrevItem;
				if (prevItem != null && prevItem.CaptureType == CaptureItemType.Menu)
				{
					prevItem.MoveToChild(this);
				}
				break;
			case CaptureItemType.DialogStart:
				Checked = true;
				break;
			}
		}

		/// <summary>
		/// fWindow selects Window, otherwise Hilight. Extending walks up Parent until a non-empty
		/// rectangle that differs from the start is found, and returns false at the root. Shrinking
		/// walks down via Target.GetChild and accepts reaching null, which for Hilight makes
		/// CreateImageObjects draw a circle at the mouse. A null control is replaced by Target only
		/// when extending. fTestOnly reports the result without assigning.
		/// </summary>
		public override bool ExtendControl(bool fWindow, bool fExtend, bool fTestOnly)
		{
			if (Target == null)
			{
				return false;
			}
			ControlInfo control;
			if (fWindow)
			{
				if (!Target.HasImageRecursive)
				{
					return false;
				}
				control = Window;
			}
			else
			{
				control = Hilight;
			}
			if (control == null)
			{
				if (!fExtend)
				{
					return false;
				}
				control = Target;
			}
			else
			{
				Rectangle bound = control.WindowRectangleWithinMonitor;
				for ( ; ; )
				{
					if (fExtend)
					{
						control = control.Parent;
					}
					else
					{
						control = Target.GetChild(control);
					}
					// Root window
					if (control == null)
					{
						break;
					}
					if (!control.WindowRectangleWithinMonitor.IsEmpty 
						&& bound != control.WindowRectangleWithinMonitor)
					{
						break;
					}
				}
				if (control == null)
				{
					if (fExtend)
					{
						return false;
					}
				}
			}
			// Really extend
			if (!fTestOnly)
			{
				if (fWindow)
				{
					Window = control;
				}
				else
				{
					Hilight = control;
				}
			}
			
			return true;
		}

		public override string Name 
		{
			get
			{
				TextGenerator generator = DocMaker.Base.TextGenerator.Current;
				
				string phrase = null;
				
				switch (CaptureType)
				{
				case CaptureItemType.MenuStart:
					phrase = generator.MenuStart();
					break;
				case CaptureItemType.MenuEnd:
					phrase = generator.MenuEnd();
					break;
				case CaptureItemType.MenuPopupStart:
					phrase = generator.MenuPopupStart(TargetName);
					break;
				case CaptureItemType.MenuPopupEnd:
					phrase = generator.MenuPopupEnd();
					break;
				case CaptureItemType.DialogStart:
					// Message-box text takes priority over the window caption; when neither is
					// found, null is passed to DialogStart.
					ControlInfo window = Target.FindWindow();
					
					string text;
					bool fMessageBox = false;
					
					if (window != null)
					{
						text = window.MessageBoxText;
						if (text != null)
						{
							fMessageBox = true;
							phrase = text;
						}
						else if (window.Text != null && window.Text.Length > 0)
						{
							phrase = window.Text;
						}
					}
					phrase = generator.DialogStart(phrase, fMessageBox);
					break;
				case CaptureItemType.DialogEnd:
					phrase = generator.DialogEnd();
					break;
				default:
					return null;
				}
				return phrase;
			}
		}

		public bool IsAccessible
		{
			get
			{
				return AccessibleRole != 0;
			}
		}

		public override bool HasImage 
		{
			get
			{
				return Target.HasImageRecursive;
			}
		}

		public override bool DisposeImage() 
		{
			if (!Target.DisposeImageRecursive())
			{
				return false;
			}
			RefreshTreeNode();
			return true;
		}

		/// <summary>
		/// Returns false without a Window. An item of this type or a derived one is contained if it
		/// has no Window or its rectangle lies inside ours; items of any other type always count as
		/// contained.
		/// </summary>
		public override bool Contains(CaptureItem item)
		{
			if (Window == null)
			{
				return false;
			}
			if (GetType().IsAssignableFrom(item.GetType()))
			{
				CaptureControlItem controlItem = (CaptureControlItem)item;
				
				if (controlItem.Window == null)
				{
					return true;
				}
				
				return Window.WindowRectangle.Contains(controlItem.Window.WindowRectangle);
			}
			return true;
		}

		////////////////////////////////////////////////////////////////////
		//
		// Draw image
		//
		////////////////////////////////////////////////////////////////////

		public override void DrawImage(ImageObjects imgobj, DeviceContext dc, bool fUnionArea)
		{
			ControlInfo ancestor;
			
			// Draw image
			ControlInfo w = Window;
			
			// Unioning first makes the device context cover the window before the border and image
			// are drawn into it.
			ControlInfo image = w.FindImage();
			// If image is not visible, don't need
			bool fControlImage = image != null && image.HasImage;
			
			// Union to init
			if (fUnionArea && fControlImage)
			{
				w.UnionArea(dc);
			}
			// Draw border
			base.DrawImage(imgobj, dc, fUnionArea);
			// And Children
			if (fControlImage)
			{
				image.DrawImage(dc);
			}
			
			// (bug #20880 & #18318)
			// New highlight every parent window
			ArrayList list = new ArrayList();
			// Ancestors are collected from innermost to outermost and added in reverse, so the
			// outermost comes first; for example Target in Panel in Form adds Form, Panel, Target.
			for (ancestor = Target; ancestor != null; ancestor = ancestor.Parent)
			{
				if (!ancestor.WindowRectangleWithinMonitor.IsEmpty)
				{
					list.Add(ancestor);
				}
			}
			for (int i = list.Count - 1; i >= 0; i--)
			{
				ControlInfo item = (ControlInfo)list[i];
				imgobj.Add(ref item.WindowRectangleWithinMonitor);
			}
		}

		/// <summary>
		/// Returns null without a Window or when no device context was produced. When printing with
		/// a user area, the area is not unioned, so the output stays confined to UserArea.
		/// </summary>
		public override unsafe ImageObjects CreateImageObjects(CaptureOptions opt, bool fForPrint)
		{
			if (Window == null)
			{
				return null;
			}
			
			ImageObjects imgobj = null;
			using (DeviceContext dc = new DeviceContext())
			{
				imgobj = new ImageObjects();

				if (HasUserArea)
				{
					dc.SetArea(ref UserArea);
				}
				
				DrawImage(imgobj, dc, !(fForPrint && HasUserArea));

				if (!dc.HasDC)
				{
					return null;
				}

				// Draw after Hilight	
				if (HilightControl)
				{
					dc.SelectObject(Module.GetStockObject(HOLLOW_BRUSH));
					// A 4-pixel pen with COLORREF 0xff, which is red. The rectangle is inflated by
					// 2 on each side and skipped when it equals the whole area. The old pen is
					// restored before the new one is deleted.
					int penWidth = 4;
					HPEN__* pen = Module.CreatePen(0, penWidth, 0xff);
					void* old = dc.SelectObject(pen);
					
					if (Hilight != null)
					{
						Rectangle target = Hilight.WindowRectangle;
						Rectangle area = dc.AreaRectangle;
						if (target != area)
						{
							target.Inflate(2, 2);
							dc.RoundRect(target, 4);
						}
					}
					else
					{
						dc.Circle(MouseLocation, 20);
					}
					dc.SelectObject(old);
					Module.DeleteObject(pen);
				}
				if (DrawMouseCursor)
				{
					if (Cursor != null)
					{
						Cursor.Draw(dc, MouseLocation);
						imgobj.Add(new ImageMouseCursorObject(this));
					}
				}
				if (HasUserArea)
				{
					imgobj.Add(new ImageUserAreaObject(this));
				}

				if (opt != null)
				{
					opt.DrawWaterMark(dc, Window.WindowRectangle);
				}
				// The rectangle is recorded alongside the image so the added objects, which use
				// screen coordinates, can be related to the bitmap.
				imgobj.ImageRectangle = dc.AreaRectangle;
				imgobj.Image = dc.CreateImage();
			}
			return imgobj;	
		}

		public Rectangle CursorBounds 
		{
			get
			{
				// Empty when no cursor was captured, so callers need no null check.
				return Cursor == null 
					? Rectangle.Empty
					: Cursor.GetBounds(MouseLocation);
			}
		}

		public void DrawCursor(Graphics g)
		{
			if (Cursor != null)
			{
				Cursor.Draw(g, MouseLocation);
			}
		}
	}
}
