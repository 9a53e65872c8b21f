// Stand-in for kernel32 (GetTempFileName, CreatePipe) as Solveto.Win32.WinKernel calls it, over .NET files and Mono's own pipes.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Solveto.Win32
{
	public class WinKernel
	{
		/// <summary>"dir\pre{hex}.tmp"; unique 0 picks a free number and creates the empty file. Returns the number, 0 on failure.</summary>
		public static uint GetTempFileName(string dir, string prefix, uint unique, StringBuilder buf)
		{
			string pre = prefix.Length > 3 ? prefix.Substring(0, 3) : prefix;
			uint start = unique != 0 ? unique : (uint)Environment.TickCount & 0xFFFF;
			for (uint n = start; ; n = (n + 1) & 0xFFFF) {
				if (n == 0)
					continue;
				string path = Path.Combine(dir, pre + n.ToString("X") + ".tmp");
				try {
					if (unique == 0)
						new FileStream(path, FileMode.CreateNew).Close();
				} catch (IOException) {
					if (File.Exists(path) && ((n + 1) & 0xFFFF) != start)
						continue;
					return 0;
				} catch (UnauthorizedAccessException) {
					return 0;
				}
				buf.Length = 0;
				buf.Append(path);
				return n;
			}
		}

		/// <summary>An anonymous pipe whose handles Mono's FileStream(IntPtr, FileAccess) accepts (libc fds are not in Mono's handle table).</summary>
		public static bool CreatePipe(out IntPtr read, out IntPtr write, object attributes, uint size)
		{
			object[] args = new object[3];
			bool ok = (bool)typeof(FileStream).Assembly.GetType("System.IO.MonoIO")
				.GetMethod("CreatePipe", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Invoke(null, args);
			read = (IntPtr)args[0];
			write = (IntPtr)args[1];
			return ok;
		}
	}
}
