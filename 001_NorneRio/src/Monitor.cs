using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorneRio {
	/// <summary>
	/// One display monitor of the layout that Refresh last read.
	/// </summary>
	public class Monitor {
		/// <summary>
		/// What Find returns when no monitor meets the rectangle (MONITOR_DEFAULTTO*).
		/// </summary>
		public enum FindDefault {
			NULL,
			PRIMARY,
			NEAREST
		}

		private static Screen[] screens;
		private readonly Screen screen;

		private Monitor(Screen screen) {
			this.screen = screen;
		}

		/// <summary>
		/// The work area: the bounds without the taskbar and docked bars.
		/// </summary>
		public Rectangle Work {
			get { return screen.WorkingArea; }
		}

		public static void Refresh() {
			screens = Screen.AllScreens;
		}

		/// <summary>
		/// The monitor with the largest part of rect; when none meets it, null, the primary
		/// monitor or the nearest one as fallback says.
		/// </summary>
		public static Monitor Find(Rectangle rect, FindDefault fallback) {
			if (screens == null) {
				Refresh();
			}
			Screen found = null;
			long best = 0;
			foreach (Screen s in screens) {
				Rectangle common = Rectangle.Intersect(s.Bounds, rect);
				long area = (long)common.Width * common.Height;
				if (area > best) {
					best = area;
					found = s;
				}
			}
			if (found == null && fallback != FindDefault.NULL) {
				best = long.MaxValue;
				foreach (Screen s in screens) {
					long dx = Math.Max(0, Math.Max(s.Bounds.Left - rect.Right, rect.Left - s.Bounds.Right));
					long dy = Math.Max(0, Math.Max(s.Bounds.Top - rect.Bottom, rect.Top - s.Bounds.Bottom));
					long distance = fallback == FindDefault.PRIMARY ? (s.Primary ? 0 : 1) : dx * dx + dy * dy;
					if (distance < best) {
						best = distance;
						found = s;
					}
				}
			}
			return found == null ? null : new Monitor(found);
		}
	}
}
