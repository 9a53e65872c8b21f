using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Solveto.Win32
{
	/// <summary>
	/// Win32 error codes of the calls this library makes, read from exceptions or the last error.
	/// </summary>
	public class Win32Error
	{
		public enum Code
		{
			ERROR_FILE_EXISTS = 80,
			ERROR_INSUFFICIENT_BUFFER = 122,
			ERROR_NO_MORE_ITEMS = 259,
		}

		/// <summary>The Win32 code sits in the low 16 bits of the exception's HRESULT.</summary>
		public static Code GetErrorCode(IOException x)
		{
			return (Code)(Marshal.GetHRForException(x) & 0xFFFF);
		}

		public static Code GetLastWin32Error()
		{
			return (Code)Marshal.GetLastWin32Error();
		}

		public static void ThrowIOError()
		{
			// HRESULT_FROM_WIN32 (Mono does not implement Marshal.GetHRForLastWin32Error)
			throw new IOException(new Win32Exception().Message, unchecked((int)0x80070000) | Marshal.GetLastWin32Error());
		}
	}
}
