using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ObvaDex;
using DocMakerHook;

namespace DocMaker
{
	/// <summary>
	/// Shows the selected step's image at ScaleImage, or smaller to fit the panel with
	/// ShrinkToFit, and the rectangles of the controls with ShowControls. Dragging with the left
	/// button sets the step's user area, the part of the image that is copied and exported. The
	/// view settings are kept in the registry with MainForm's.
	/// </summary>
	public class CaptureItemPictureBox : Control
	{
		CaptureOptions Options;
		CaptureItem Item;
		ImageObjects Objects;
		bool Dragging;
		Point DragStart;
		Rectangle Drag;

		[Registry(DefaultValue = 100)]
		int ViewScalePercent = 100;

		[Registry(DefaultValue = false)]
		bool ViewShrinkToFit;

		[Registry(DefaultValue = false)]
		bool ViewControls;

		public CaptureItemPictureBox(CaptureOptions options)
		{
			Options = options;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.UserPaint, true);
		}

		/// <summary>The step to show; null shows nothing.</summary>
		public CaptureItem CaptureItem
		{
			set
			{
				if (Objects != null)
					Objects.Dispose();
				Item = value;
				Objects = (value == null ? null : value.CreateImageObjects(Options, false));
				UpdateLayout();
				if (Objects != null)
					MainForm.Current.StatusRectangle = Objects.ImageRectangle;
			}
		}

		public double ScaleImage
		{
			get { return ViewScalePercent / 100.0; }
			set { ViewScalePercent = (int) (value * 100); UpdateLayout(); }
		}

		public bool ShrinkToFit
		{
			get { return ViewShrinkToFit; }
			set { ViewShrinkToFit = value; UpdateLayout(); }
		}

		public bool ShowControls
		{
			get { return ViewControls; }
			set { ViewControls = value; Invalidate(); }
		}

		/// <summary>The factor drawn: ScaleImage, lowered to fit the parent with ShrinkToFit.</summary>
		float DrawScale
		{
			get
			{
				float s = ViewScalePercent / 100f;
				if (ViewShrinkToFit && Objects != null && Parent != null)
				{
					Size img = Objects.ImageRectangle.Size;
					Size room = Parent.ClientSize;
					s = Math.Min(s, Math.Min((float) room.Width / img.Width, (float) room.Height / img.Height));
				}
				return s;
			}
		}

		void UpdateLayout()
		{
			Size size = Size.Empty;
			if (Objects != null)
			{
				float s = DrawScale;
				size = new Size((int) (Objects.ImageRectangle.Width * s), (int) (Objects.ImageRectangle.Height * s));
			}
			Size = size;
			Invalidate();
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (Parent != null)
				Parent.Resize += new EventHandler(OnParentResize);
		}

		void OnParentResize(object sender, EventArgs e)
		{
			if (ViewShrinkToFit)
				UpdateLayout();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (Objects == null || Objects.Image == null)
				return;
			Graphics g = e.Graphics;
			float s = DrawScale;
			Rectangle r = Objects.ImageRectangle;
			g.InterpolationMode = (s >= 1 ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic);
			g.ScaleTransform(s, s);
			g.DrawImage(Objects.Image, 0, 0, r.Width, r.Height);
			// The objects are in screen coordinates.
			g.TranslateTransform(-r.X, -r.Y);
			foreach (ImageObject o in Objects.Objects)
			{
				if (o is ImageUserAreaObject || (ViewControls && o is ImageControlObject))
					o.Draw(g);
			}
			g.ResetTransform();
			if (Dragging)
				ControlPaint.DrawFocusRectangle(g, Drag);
		}

		/// <summary>The item that holds the user area: a group's primary child, else the item.</summary>
		CaptureControlItem UserAreaItem
		{
			get
			{
				if (Item == null || Objects == null)
					return null;
				CaptureItem child = Item.PrimaryChild;
				return (child != null ? child : Item) as CaptureControlItem;
			}
		}

		Rectangle ToScreen(Rectangle r)
		{
			float s = DrawScale;
			Point o = Objects.ImageRectangle.Location;
			return new Rectangle(o.X + (int) (r.X / s), o.Y + (int) (r.Y / s), (int) (r.Width / s), (int) (r.Height / s));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left || UserAreaItem == null)
				return;
			Dragging = true;
			DragStart = new Point(e.X, e.Y);
			Drag = Rectangle.Empty;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!Dragging)
				return;
			Drag = Rectangle.FromLTRB(Math.Min(DragStart.X, e.X), Math.Min(DragStart.Y, e.Y),
				Math.Max(DragStart.X, e.X), Math.Max(DragStart.Y, e.Y));
			Drag.Intersect(ClientRectangle);
			MainForm.Current.StatusRectangle = ToScreen(Drag);
			Invalidate();
		}

		/// <summary>A drag of a few pixels is a click and sets nothing.</summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!Dragging)
				return;
			Dragging = false;
			Rectangle area = ToScreen(Drag);
			if (area.Width > 2 && area.Height > 2)
			{
				UserAreaItem.UserArea = area;
				MainForm.Current.OnSelectedItemChanged();
			}
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Objects != null)
				Objects.Dispose();
			base.Dispose(disposing);
		}
	}
}
