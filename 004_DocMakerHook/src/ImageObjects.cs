using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DocMakerHook
{
	/// <summary>
	/// A step's image and the objects shown on it. All rectangles are in screen coordinates:
	/// ImageRectangle is where Image lies on the screen.
	/// </summary>
	public class ImageObjects : IDisposable
	{
		ArrayList objects = new ArrayList();
		Rectangle imageRectangle;
		Image image;

		public Rectangle ImageRectangle
		{
			get { return imageRectangle; }
			set { imageRectangle = value; }
		}

		public Image Image
		{
			get { return image; }
			set { image = value; }
		}

		/// <summary>ImageControlObject (the target and its ancestors, outermost first),
		/// ImageMouseCursorObject, ImageUserAreaObject.</summary>
		public ImageObject[] Objects
		{
			get { return (ImageObject[])objects.ToArray(typeof(ImageObject)); }
		}

		public void Add(ref Rectangle rect)
		{
			objects.Add(new ImageControlObject(rect));
		}

		public void Add(ImageObject obj)
		{
			objects.Add(obj);
		}

		public void Dispose()
		{
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
		}
	}

	/// <summary>Something shown on a step's image.</summary>
	public abstract class ImageObject
	{
		/// <summary>In screen coordinates.</summary>
		public abstract Rectangle Bounds { get; }

		/// <summary>Draws on g, whose origin is the screen origin.</summary>
		public abstract void Draw(Graphics g);
	}

	/// <summary>A control's rectangle: a dotted frame.</summary>
	public class ImageControlObject : ImageObject
	{
		Rectangle bounds;

		public ImageControlObject(Rectangle rect)
		{
			bounds = rect;
		}

		public override Rectangle Bounds
		{
			get { return bounds; }
		}

		public override void Draw(Graphics g)
		{
			using (Pen pen = new Pen(Color.Blue))
			{
				pen.DashStyle = DashStyle.Dot;
				g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
			}
		}
	}

	public class ImageMouseCursorObject : ImageObject
	{
		CaptureControlItem item;

		public ImageMouseCursorObject(CaptureControlItem item)
		{
			this.item = item;
		}

		public override Rectangle Bounds
		{
			get { return item.CursorBounds; }
		}

		public override void Draw(Graphics g)
		{
			item.DrawCursor(g);
		}
	}

	/// <summary>The user area: a dashed frame.</summary>
	public class ImageUserAreaObject : ImageObject
	{
		CaptureControlItem item;

		public ImageUserAreaObject(CaptureControlItem item)
		{
			this.item = item;
		}

		public CaptureControlItem Item
		{
			get { return item; }
		}

		public override Rectangle Bounds
		{
			get { return item.UserArea; }
		}

		public override void Draw(Graphics g)
		{
			Rectangle r = item.UserArea;
			using (Pen pen = new Pen(Color.Black))
			{
				pen.DashStyle = DashStyle.Dash;
				g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
		}
	}
}
