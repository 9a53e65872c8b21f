// Stand-in for ole32's OleSetClipboard, over the WinForms clipboard (Mono's X11 clipboard here).
using System.Runtime.InteropServices;

public static unsafe partial class Module
{
	/// <summary>OleSetClipboard(NULL) empties the clipboard and returns S_OK. A data object
	/// cannot come as an int, so any other value gets E_INVALIDARG; a clipboard that cannot be
	/// opened gives its error code as the HRESULT.</summary>
	public static int OleSetClipboard(int pDataObj)
	{
		if (pDataObj != 0)
			return unchecked((int)0x80070057);
		try {
			System.Windows.Forms.Clipboard.Clear();
		} catch (ExternalException e) {
			return e.ErrorCode;
		}
		return 0;
	}
}
