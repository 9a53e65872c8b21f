namespace Solveto.IO {
    using System;
    using System.IO;
    using System.Text;
    using Solveto.Win32;

    /// <preliminary/>
    public class IOUtilities
    {
        /// <summary>
        /// Win32 MAX_PATH; used as the buffer capacity for GetTempFileName.
        /// </summary>
        public const int MAX_PATH = 260;

        public static string ReplaceInvalidPathChars(string name) {
            // Output has the same length as the input, and each invalid character becomes '_'.
            char[] newName = new char[name.Length];
            for (int i = 0; i < name.Length; i++) {
                char ch = name[i];
                if (IsInvalidPathChar(ch))
                    ch = '_';
                newName[i] = ch;
            }
            return new string(newName);
        }

        public static bool IsInvalidPathChar(char ch) {
            // Separators and wildcards are rejected as well, so the result is usable as a single
            // file name component.
            return ch == Path.DirectorySeparatorChar ||
                ch == Path.AltDirectorySeparatorChar ||
                ch == Path.VolumeSeparatorChar ||
                ch == '?' ||
                ch == '*' ||
                Array.IndexOf(Path.InvalidPathChars, ch) >= 0;
        }

        /// <summary>
        /// Creates and opens a stream from a unique temporal file.
        /// </summary>
        /// <param name="path">Full path and file name of the file.</param>
        /// <returns>A file stream.</returns>
        /// <remarks>
        /// This method generates unique names by inserting a number before the extension.
        /// For example, for a file called "file.txt", it creates the file "file.0.txt",
        /// and if "file.0.txt" exists the new file is "file.1.txt".
        /// If the path has no file extension, the number is appended at the end,
        /// for example, "file.0", "file.1", etc.
        /// </remarks>
        public static FileStream CreateTemporaryFileStream(string path) {
            return CreateTemporaryFileStream(new FileInfo(path));
        }
        /// <summary>
        /// Creates and opens a stream from a unique temporal file.
        /// </summary>
        /// <param name="file">
        /// File information for the desired file.
        /// </param>
        /// <returns>A file stream.</returns>
        /// <remarks>
        /// This method generates unique names by inserting a number before the extension.
        /// For example, for a file called "file.txt", it creates the file "file.0.txt",
        /// and if "file.0.txt" exists the new file is "file.1.txt".
        /// If the path has no file extension, the number is appended at the end,
        /// for example, "file.0", "file.1", etc.
        /// </remarks>
        public static FileStream CreateTemporaryFileStream(FileInfo file) {
            string baseName = Path.GetFileNameWithoutExtension(file.Name);
            // The loop has no upper bound; it ends only when a name is free or a different IO
            // error occurs.
            for (int i = 0; ; i++) {
                try {
                    string path = Path.Combine(
                        file.DirectoryName,
                        baseName + "." + i + file.Extension
                    );
                    // CreateNew fails if the file exists, so finding and creating the name is one
                    // atomic step with no race.
                    return new FileStream(path, FileMode.CreateNew);
                } catch (IOException x) {
                    // Only "file exists" moves on to the next number; any other IO error is
                    // rethrown.
                    if (Win32Error.GetErrorCode(x) != Win32Error.Code.ERROR_FILE_EXISTS)
                        throw;
                }
            }
        }

        /// <summary>
        /// <a href="">GetTempFileName Function</a>
        /// </summary>
        /// <param name="directory">Directory to create the file in.</param>
        public static string GetTempFileName(string directory) {
            StringBuilder tempPath = new StringBuilder(IOUtilities.MAX_PATH);
            // A unique value of 0 makes the system generate the name and create an empty file; the
            // buffer must hold MAX_PATH characters.
            if (WinKernel.GetTempFileName(directory, "tmp", 0, tempPath) == 0)
                Win32Error.ThrowIOError();
            return tempPath.ToString();
        }
	}
}
