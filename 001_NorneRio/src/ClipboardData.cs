using System.Drawing;

namespace NorneRio {
	public partial class Clipboard {
		/// <summary>
		/// Places data on the clipboard. With copy true the clipboard keeps its own copy of an
		/// image, since callers dispose theirs right after.
		/// </summary>
		public static void SetDataObject(object obj, bool copy) {
			if (copy && obj is Image) {
				obj = ((Image)obj).Clone();
			}
			System.Windows.Forms.Clipboard.SetDataObject(obj, copy);
		}
	}
}
