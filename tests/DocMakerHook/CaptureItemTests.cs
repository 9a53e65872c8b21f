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
		readonly Recorder recorder;

		public CaptureItemTests()
		{
			TextGenerators.Initialize();
			recorder = new Recorder(tree);
			tree.CheckBoxes = true;
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(200, 150);
			form.Size = new Size(320, 200);
			form.Text = "Hook test";
			form.BackColor = Color.LightGreen;
			button.Text = "OK";
			button.Bounds = new Rectangle(100, 60, 90, 40);
			form.Controls.Add(button);
			form.Controls.Add(tree);
			tree.Bounds = new Rectangle(0, 0, 60, 100);
			form.Show();
			Pump();
		}

		public void Dispose()
		{
			recorder.Dispose();
			form.Dispose();
		}

		static void Pump()
		{
			for (int i = 0; i < 30; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		static void MovePointer(Point p)
		{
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
			MovePointer(new Point(r.X + 20, r.Y + 15));
			recorder.Options.Capture();
			return (CaptureControlItem)CaptureItem.ItemFromNode(tree.Nodes[tree.Nodes.Count - 1]);
		}

		static int Count(Bitmap bmp, Rectangle area, Func<Color, bool> test)
		{
			int n = 0;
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
			bmp.Save("/tmp/docmakerhook-item.png", ImageFormat.Png);
			Rectangle window = form.Bounds, control = button.RectangleToScreen(button.ClientRectangle);
			Assert.Equal(window.Size, objs.ImageRectangle.Size);
			// the window's own pixels (green background) are in the image
			Assert.True(Count(bmp, new Rectangle(5, 5, 40, 40), c => c.G > 200 && c.R < 200) > 1000);
			// the red ring runs 2 pixels outside the control, not inside it
			control.Offset(-objs.ImageRectangle.X, -objs.ImageRectangle.Y);
			Rectangle ring = Rectangle.Inflate(control, 4, 4);
			Assert.True(Count(bmp, new Rectangle(ring.X, ring.Y, ring.Width, 6), IsRed) > 100);
			Assert.Equal(0, Count(bmp, Rectangle.Inflate(control, -4, -4), IsRed));
			// the cursor was drawn at the pointer and listed as an object
			Assert.Contains(objs.Objects, o => o is ImageMouseCursorObject);
			Assert.Equal("Click the OK (push button) in the Hook test (window).", item.Text);
		}
	}
}
