/*
 * Captures steps from a real window and checks both the images and the step tree. The constructor
 * shows a fixed-size green form holding an OK button and a check-box tree, hands the tree to a
 * Recorder, and pumps messages until the window is on screen. Tests either move the real pointer
 * with the xdotool program, or build items directly with Captured. They then render the item and
 * count pixels by colour to see what was drawn. Items live as nodes of the shared tree, so order,
 * grouping, checking and disposal are checked through both the items and the nodes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DocMaker.Base;
using DocMakerHook;
using Xunit;

namespace DocMaker.Tests.DocMakerHook
{
	public class CaptureItemTests : IDisposable
	{
		readonly Form form = new Form();
		readonly Button button = new Button();
		readonly TreeView tree = new TreeView();
		/// <summary>
		/// Built over tree, so every captured step appears as a node there.
		/// </summary>
		readonly Recorder recorder;

		public CaptureItemTests()
		{
			TextGenerators.Initialize();
			recorder = new Recorder(tree);
			tree.CheckBoxes = true;
			form.StartPosition = FormStartPosition.Manual;
			// A fixed screen position and size let the pixel regions below land on known parts of
			// the window.
			form.Location = new Point(200, 150);
			form.Size = new Size(320, 200);
			form.Text = "Hook test";
			form.BackColor = Color.LightGreen;
			button.Text = "OK";
			button.Bounds = new Rectangle(100, 60, 90, 40);
			form.Controls.Add(button);
			form.Controls.Add(tree);
			// The tree sits at the top left, clear of the button, so a pointer move to one never
			// lands on the other.
			tree.Bounds = new Rectangle(0, 0, 60, 100);
			form.Show();
			Pump();
		}

		public void Dispose()
		{
			// The recorder goes first, while the form and its tree still exist.
			recorder.Dispose();
			form.Dispose();
		}

		static void Pump()
		{
			// Thirty rounds of DoEvents with a 10 ms sleep give roughly 300 ms for repainting and
			// input delivery to reach the form.
			for (int i = 0; i < 30; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		static void MovePointer(Point p)
		{
			// Waiting for xdotool to exit, then pumping, makes sure the pointer has moved before
			// anything is captured.
			using (Process x = Process.Start("xdotool", string.Format("mousemove {0} {1}", p.X, p.Y)))
			{
				x.WaitForExit();
			}
			Pump();
		}

		/// <summary>Captures the button (PrintScreen path) and returns the item.</summary>
		CaptureControlItem CaptureButton()
		{
			Rectangle r = button.RectangleToScreen(button.ClientRectangle);
			// Twenty right and fifteen down from the button's corner lies inside its 90 by 40
			// area.
			MovePointer(new Point(r.X + 20, r.Y + 15));
			recorder.Options.Capture();
			// The newest step is the last top-level node.
			return (CaptureControlItem)CaptureItem.ItemFromNode(tree.Nodes[tree.Nodes.Count - 1]);
		}

		static int Count(Bitmap bmp, Rectangle area, Func<Color, bool> test)
		{
			int n = 0;
			// The area is clamped to the bitmap, so only its inside pixels count: an area at x -5,
			// 10 wide, scans x 0 to 4.
			for (int y = Math.Max(area.Top, 0); y < Math.Min(area.Bottom, bmp.Height); y++)
				for (int x = Math.Max(area.Left, 0); x < Math.Min(area.Right, bmp.Width); x++)
					if (test(bmp.GetPixel(x, y)))
						n++;
			return n;
		}

		static bool IsRed(Color c) { return c.R > 200 && c.G < 60 && c.B < 60; }

		[Fact]
		public void CapturedControlShowsWindowRingAndCursor()
		{
			CaptureControlItem item = CaptureButton();
			ImageObjects objs = item.CreateImageObjects(recorder.Options, false);
			Bitmap bmp = (Bitmap)objs.Image;
			// The image is also saved to /tmp for inspection. No assertion reads it.
			bmp.Save("/tmp/docmakerhook-item.png", ImageFormat.Png);
			Rectangle control = button.RectangleToScreen(button.ClientRectangle);
			// The image covers the form's client area in screen coordinates, not just the button.
			Assert.Equal(form.RectangleToScreen(form.ClientRectangle), objs.ImageRectangle);
			// the window's own pixels (green background) are in the image
			Assert.True(Count(bmp, new Rectangle(240, 120, 40, 40), c => c.G > 200 && c.R < 200) > 1000);
			// the red ring runs 2 pixels outside the control, not inside it
			control.Offset(-objs.ImageRectangle.X, -objs.ImageRectangle.Y);
			// A 6-row band from the control inflated by 4 covers the ring's top edge. Shrinking
			// the control by 4 instead checks that no red falls inside the button.
			Rectangle ring = Rectangle.Inflate(control, 4, 4);
			Assert.True(Count(bmp, new Rectangle(ring.X, ring.Y, ring.Width, 6), IsRed) > 100);
			Assert.Equal(0, Count(bmp, Rectangle.Inflate(control, -4, -4), IsRed));
			// the cursor was drawn at the pointer and listed as an object
			Assert.Contains(objs.Objects, o => o is ImageMouseCursorObject);
			Assert.Equal("Click the OK button.", item.Text);
		}

		/// <summary>An item of the type captured on the button as the recorder does it.</summary>
		unsafe CaptureControlItem Captured(CaptureItemType type)
		{
			Rectangle r = button.RectangleToScreen(button.ClientRectangle);
			// The window is found with WindowFromPoint at the point without moving the real
			// pointer. LastMouseLocation is set to the same point before the capture runs.
			tagPOINT pt = new tagPOINT { x = r.X + 20, y = r.Y + 15 };
			recorder.Options.LastMouseLocation = new Point(pt.x, pt.y);
			CaptureControlItem item = new CaptureControlItem(type);
			item.Capture(recorder.Options, Module.WindowFromPoint(pt), null, 0);
			// Adding the item after capture passes it through the recorder's own placement, so
			// grouping and order rules apply as in recording.
			recorder.Options.Add(item);
			return item;
		}

		Bitmap Image(CaptureItem item)
		{
			return (Bitmap)item.CreateImageObjects(recorder.Options, false).Image;
		}

		[Fact]
		public void ExtendControlWidensAndNarrowsWindowAndHilight()
		{
			CaptureControlItem item = CaptureButton();
			Size full = form.ClientSize, control = button.Size;
			// The call that would change nothing returns false. With the first flag true, the
			// image size follows the second flag: false gives the button, true the whole window.
			Assert.False(item.ExtendControl(true, true, true));
			Assert.True(item.ExtendControl(true, false, false));
			Assert.Equal(control, Image(item).Size);
			Assert.True(item.ExtendControl(true, true, false));
			Assert.Equal(full, Image(item).Size);
			// the highlight grows to the window (no ring at the button) and back to the button
			Rectangle ring = Rectangle.Inflate(button.Bounds, 4, 4);
			// Only the ring's top band is scanned. Button bounds are client coordinates, which
			// match image coordinates while the image is the whole client area.
			ring.Height = 6;
			Assert.True(item.ExtendControl(false, true, false));
			Assert.Equal(0, Count(Image(item), ring, IsRed));
			Assert.True(item.ExtendControl(false, false, false));
			Assert.True(Count(Image(item), ring, IsRed) > 100);
		}

		[Fact]
		public void UserAreaCropsTheExportedImage()
		{
			CaptureControlItem item = CaptureButton();
			Rectangle area = Rectangle.Inflate(button.RectangleToScreen(button.ClientRectangle), 10, 10);
			// UserArea is in screen coordinates, here the button plus 10 pixels on each side, so a
			// 90 by 40 button exports a 110 by 60 image.
			item.UserArea = area;
			using (Image img = item.CreateImage(recorder.Options))
				Assert.Equal(area.Size, img.Size);
			// on screen the whole window stays, with the user area shown as an object
			ImageObjects objs = item.CreateImageObjects(recorder.Options, false);
			Assert.Equal(form.ClientSize, objs.Image.Size);
			Assert.Contains(objs.Objects, o => o is ImageUserAreaObject && o.Bounds == area);
			item.ClearUserArea();
			Assert.False(item.HasUserArea);
		}

		[Fact]
		public void WaterMarkIsDrawnWhileTextIsSet()
		{
			CaptureControlItem item = CaptureButton();
			// Only exact mid-gray counts: none before the text is set and over 200 after show the
			// mark is drawn only while WaterMarkText is set.
			Func<Color, bool> gray = c => c.R == 0x80 && c.G == 0x80 && c.B == 0x80;
			Rectangle all = new Rectangle(Point.Empty, form.ClientSize);
			Assert.Equal(0, Count(Image(item), all, gray));
			recorder.Options.WaterMarkText = "TRIAL";
			Assert.True(Count(Image(item), all, gray) > 200);
			recorder.Options.WaterMarkText = null;
		}

		[Fact]
		public void AutoPlaceGroupsMenuStepsUnderMenuItem()
		{
			CaptureControlItem bar = Captured(CaptureItemType.MouseClick);
			Captured(CaptureItemType.MenuStart);
			Captured(CaptureItemType.MenuPopupStart);
			CaptureControlItem choice = Captured(CaptureItemType.MouseClick);
			Captured(CaptureItemType.MenuPopupEnd);
			CaptureControlItem end = Captured(CaptureItemType.MenuEnd);
			// The six menu steps collapse into one top-level Menu node holding all six children.
			Assert.Equal(1, tree.Nodes.Count);
			CaptureItem menu = recorder.Options.FirstItem;
			Assert.Equal(CaptureItemType.Menu, menu.CaptureType);
			Assert.Equal(6, menu.TreeNode.Nodes.Count);
			// The recursive walk enters the group at its first click, and the group text comes
			// from the OK button item inside it.
			Assert.Same(bar, menu.NextItemRecursive);
			Assert.Same(end, menu.PrimaryChild);
			Assert.Equal("Choose the OK button.", menu.Text);
			// a later popup end joins the group
			CaptureControlItem popupEnd = Captured(CaptureItemType.MenuPopupEnd);
			Assert.Same(menu, popupEnd.ParentItem);
		}

		[Fact]
		public void CheckingNavigatingMovingAndDisposingKeepTheTree()
		{
			CaptureControlItem a = Captured(CaptureItemType.MouseDown), b = Captured(CaptureItemType.MouseUp), c = Captured(CaptureItemType.MouseClick);
			// An unchecked item is still the plain next item, but NextCheckedItemRecursive skips
			// it.
			b.Checked = false;
			Assert.Same(b, a.NextItem);
			Assert.Same(c, a.NextCheckedItemRecursive);
			Assert.Same(a, b.FindPrevItem(CaptureItemType.MouseDown));
			// b becomes a's child. The recursive walk still runs a, b, c both ways, while b, now
			// the only child, has no next sibling.
			a.MoveToChild(b);
			Assert.Same(b, a.NextItemRecursive);
			Assert.Same(c, b.NextItemRecursive);
			Assert.Same(b, c.PrevItemRecursive);
			Assert.Null(b.NextItem);
			b.UserText = "Mine";
			// A UserText shows in the node only after RefreshTreeNode.
			b.RefreshTreeNode();
			Assert.Equal("Mine", b.TreeNode.Text);
			// Disposing a also removes its child b, leaving c as the only node and the first
			// checked item.
			a.Dispose();
			Assert.Same(c, recorder.Options.FirstCheckedItem);
			Assert.Equal(1, tree.Nodes.Count);
			Assert.Null(CaptureItem.ItemFromNode(null));
		}

		[Fact]
		public void DisposeUnusedImagesFreesUncheckedItems()
		{
			CaptureControlItem kept = Captured(CaptureItemType.MouseClick), unused = Captured(CaptureItemType.MouseClick);
			unused.Checked = false;
			// Returns the number of images freed: one, from the unchecked item. An unchecked item
			// without an image then yields no image at all.
			Assert.Equal(1, recorder.Options.DisposeUnusedImages());
			Assert.False(unused.HasImage);
			Assert.Null(unused.CreateImage(recorder.Options));
			Assert.True(kept.HasImage);
			Assert.Equal(0, recorder.Options.DisposeUnusedImages(1));
		}

		static void Xdotool(string args)
		{
			// Unlike MovePointer, messages are pumped while xdotool runs, so the form keeps
			// handling input during the clicks instead of waiting for them to end.
			using (Process x = Process.Start("xdotool", args))
				while (!x.WaitForExit(5))
					Application.DoEvents();
			Pump();
		}

		[Fact]
		public void RecordingClicksAddsItemsInOrderAndStopEnds()
		{
			int changes = 0;
			recorder.RunningStateChanged += delegate { changes++; };
			Rectangle r = button.RectangleToScreen(button.ClientRectangle);
			recorder.Start();
			Xdotool(string.Format("mousemove {0} {1}", r.X + 20, r.Y + 15));
			// Two clicks 0.1 s apart are recorded as one double click, then the right press and
			// release on the tree as one click.
			Xdotool("mousedown 1 sleep 0.05 mouseup 1 sleep 0.1 mousedown 1 sleep 0.05 mouseup 1");
			Point inTree = tree.PointToScreen(new Point(30, 80));
			Xdotool(string.Format("mousemove {0} {1}", inTree.X, inTree.Y));
			Xdotool("mousedown 3");
			Xdotool("mouseup 3");
			recorder.Stop();
			Assert.False(recorder.IsRunning);
			// Start and Stop each raise RunningStateChanged once.
			Assert.Equal(2, changes);
			Assert.Equal(2, tree.Nodes.Count);
			CaptureItem first = recorder.Options.FirstItem;
			Assert.Equal(CaptureItemType.MouseDoubleClick, first.CaptureType);
			Assert.Equal("Double-click the OK button.", first.Text);
			Assert.True(first.HasImage);
			Assert.Equal(CaptureItemType.MouseClick, first.NextItem.CaptureType);
			// the tree has no title: MSAA gives no name, and the sentence says so
			Assert.Equal("Right-click the unnamed client.", first.NextItem.Text);
			// Clear empties the tree.
			recorder.Clear();
			Assert.Equal(0, tree.Nodes.Count);
		}

		[Fact]
		public void ReleaseWhosePressWasNotCapturedAsksForSlowerClicks()
		{
			Rectangle r = button.RectangleToScreen(button.ClientRectangle);
			Xdotool(string.Format("mousemove {0} {1}", r.X + 20, r.Y + 15));
			recorder.Start();
			Xdotool("mousedown 1 sleep 0.05 mouseup 1");
			// A press and release both seen while recording leave the flag false.
			Assert.False(recorder.NeedSlowerClick);
			// pressed while the hook was not looking: the release comes alone after the click
			recorder.Stop();
			Xdotool("mousedown 1");
			recorder.Start();
			Xdotool("mouseup 1");
			recorder.Stop();
			Assert.True(recorder.NeedSlowerClick);
		}

		[Fact]
		public void EditedLabelBecomesTheStepText()
		{
			CaptureControlItem item = CaptureButton();
			// OnAfterLabelEdit is raised directly with the new label, as finishing an in-place
			// edit of the node would.
			typeof(TreeView).GetMethod("OnAfterLabelEdit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(tree, new object[] { new NodeLabelEditEventArgs(item.TreeNode, "Press OK to go on.") });
			Assert.Equal("Press OK to go on.", item.Text);
		}
	}
}
