using System;
using System.Windows.Forms;
using System.Drawing;

namespace ObvaDex {
	public partial class FormStateSaver {
		/// <summary>
		/// Remembers the bounds while the form is normal and its window state, and tells of a
		/// changed state.
		/// </summary>
		private void SaveStates() {
			Form form = Form;
			FormWindowState state = form.WindowState;
			if (state == FormWindowState.Normal) {
				LastNormalClientRectangle = form.Bounds;
			}
			if (state != LastWindowState) {
				if (state == FormWindowState.Minimized) {
					LastWindowStateBeforeMinimize = LastWindowState;
				}
				LastWindowState = state;
				OnFormStateChanged();
			}
		}
	}
}
