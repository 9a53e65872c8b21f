/*
 * Creates an anonymous pipe through the Win32 CreatePipe call and wraps its two handles as a
 * read-only and a write-only FileStream; a failed call throws Win32Exception.
 */
namespace Solveto.IO {
    using System;
    using System.IO;
    using System.ComponentModel;
    using Solveto.Win32;

    /// <summary>
    /// Implements anonymous pipes.
    /// </summary>
    public class PipeStream {
        public PipeStream() {
        }
        public static void Create(out FileStream read, out FileStream write) {
            IntPtr readH;
            IntPtr writeH;
            if (!WinKernel.CreatePipe(out readH, out writeH, null, 0))
                throw new Win32Exception();
            read = new FileStream(readH, FileAccess.Read);
            write = new FileStream(writeH, FileAccess.Write);
        }
    }
}
