using System;
using System.Runtime.InteropServices;

namespace Solveto.Win32
{
	/// <summary>
	/// MS-IME の IFELanguage インタフェース (msime.h)
	/// </summary>
	[ComImport, Guid("019F7152-E6DB-11d0-83C3-00C04FDDB82E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IFELanguage
	{
		void Open();
		void Close();
		/// <summary>3番目の GetJMorphResult。結果は CoTaskMem の MORRSLT ブロック</summary>
		[PreserveSig]
		MsIme.HRESULT GetMorphResult(MsIme.Request request, MsIme.Mode mode, int cch, [MarshalAs(UnmanagedType.LPWStr)] string input, IntPtr pfCInfo, out IntPtr result);
		int GetConversionModeCaps();
		/// <summary>start は 1 から、length -1 は末尾まで</summary>
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetPhonetic([MarshalAs(UnmanagedType.BStr)] string value, int start, int length);
	}

	/// <summary>
	/// MS-IME の IFELanguage2 インタフェース
	/// </summary>
	[ComImport, Guid("21164102-C24A-11d1-851A-00C04FCC6B14"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IFELanguage2 : IFELanguage
	{
	}
}
