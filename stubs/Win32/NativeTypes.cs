// Stand-in for the Windows API: the native structs (windef.h, winuser.h) that the C++/CLI-shaped code names.
using System.Runtime.InteropServices;

/// <summary>RECT: left, top, right and bottom at byte offsets 0, 4, 8 and 12.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct tagRECT
{
	public int left;
	public int top;
	public int right;
	public int bottom;
}
