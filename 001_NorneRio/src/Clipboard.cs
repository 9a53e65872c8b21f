using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NorneRio {
						public partial class Clipboard {
														#region Public methods

														/// <summary>
														/// Passing 0 to OleSetClipboard empties the clipboard
														/// instead of placing a data object on it.
														/// </summary>
														public unsafe static void EmptyClipboard() {
																			int hr = Module.OleSetClipboard(0);

																			// A negative HRESULT means failure, so it is
																			// rethrown as the matching managed exception.
																			if (hr < 0) {
																											Marshal.ThrowExceptionForHR(hr);
																			}
														}

														public static void SetDataObject(object obj) {
																			SetDataObject(obj, false);
														}

														#endregion
						}
}
