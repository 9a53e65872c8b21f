/*
 * Checks the Solveto.IO helpers in a fresh temp folder per test, created in the constructor and
 * removed in Dispose. The helpers are safe file names, numbered temporary files, kernel temp
 * names, a pipe made of two FileStreams, and TransactionalFileStream. TransactionalFileStream
 * writes beside its target and replaces the target only on close, keeping the old file as a
 * numbered backup.
 */
using System;
using System.IO;
using System.Text;
using Solveto.IO;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	public class IOTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "solveto-io-" + Guid.NewGuid().ToString("N"));

		public IOTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { Directory.Delete(dir, true); }

		[Fact]
		public void SafeNamesAndNumberedTemporaryFiles()
		{
			// Each of '/', '*' and '?' becomes '_'.
			Assert.Equal("a_b_c_", IOUtilities.ReplaceInvalidPathChars("a/b*c?"));
			string path = Path.Combine(dir, "file.txt");
			using (FileStream a = IOUtilities.CreateTemporaryFileStream(path))
			using (FileStream b = IOUtilities.CreateTemporaryFileStream(path)) {
				// The number goes between the name and the extension, starting at 0 and moving to
				// 1 while the first file is still open.
				Assert.Equal(Path.Combine(dir, "file.0.txt"), a.Name);
				Assert.Equal(Path.Combine(dir, "file.1.txt"), b.Name);
			}
		}

		[Fact]
		public void KernelTempFileNameCreatesAnEmptyFile()
		{
			// Two calls in one folder give different names, each naming an existing empty file.
			string a = IOUtilities.GetTempFileName(dir), b = IOUtilities.GetTempFileName(dir);
			Assert.NotEqual(a, b);
			Assert.Equal(0, new FileInfo(a).Length);
			Assert.Matches(@"^tmp[0-9A-F]{1,4}\.tmp$", Path.GetFileName(a));
			// A folder that does not exist throws IOException.
			Assert.Throws<IOException>(() => IOUtilities.GetTempFileName(Path.Combine(dir, "missing")));
		}

		[Fact]
		public void PipeCarriesBytesFromWriterToReader()
		{
			FileStream read, write;
			PipeStream.Create(out read, out write);
			using (read) {
				using (write)
					write.Write(new byte[] { 1, 2, 3 }, 0, 3);
				byte[] buf = new byte[8];
				Assert.Equal(3, read.Read(buf, 0, buf.Length));
				Assert.Equal(0, read.Read(buf, 0, buf.Length));
			}
		}

		[Fact]
		public void TransactionalFileCommitsWithBackupAndRollsBack()
		{
			string path = Path.Combine(dir, "a.txt");
			File.WriteAllText(path, "old");
			using (TransactionalFileStream t = new TransactionalFileStream(path)) {
				Write(t, "new");
				// Until close, the target still holds the old text.
				Assert.Equal("old", File.ReadAllText(path));
			}
			Assert.Equal("new", File.ReadAllText(path));
			// Closing commits the new text and keeps the old contents as a.1.txt.
			Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "a.1.txt")));
			TransactionalFileStream r = new TransactionalFileStream(path);
			Write(r, "lost");
			// Rollback discards the written text, and Close leaves no a.txt.tmp behind.
			r.Rollback();
			r.Close();
			Assert.Equal("new", File.ReadAllText(path));
			Assert.False(File.Exists(Path.Combine(dir, "a.txt.tmp")));
		}

		[Fact]
		public void TransactionalFilesWithTheSameBaseNameKeepTheirOwnText()
		{
			// Both targets share the base name a, so their pending writes must not collide.
			TransactionalFileStream txt = new TransactionalFileStream(Path.Combine(dir, "a.txt"));
			TransactionalFileStream doc = new TransactionalFileStream(Path.Combine(dir, "a.doc"));
			Write(txt, "A");
			Write(doc, "B");
			txt.Close();
			doc.Close();
			Assert.Equal("A", File.ReadAllText(Path.Combine(dir, "a.txt")));
			Assert.Equal("B", File.ReadAllText(Path.Combine(dir, "a.doc")));
		}

		[Fact]
		public void TransactionalFileNamedTmpKeepsItsTarget()
		{
			// A target already ending in .tmp must not be mistaken for a temporary file; its
			// backup is b.1.tmp.
			string path = Path.Combine(dir, "b.tmp");
			File.WriteAllText(path, "old");
			using (TransactionalFileStream t = new TransactionalFileStream(path)) {
				Assert.Equal("old", File.ReadAllText(path));
				Write(t, "new");
			}
			Assert.Equal("new", File.ReadAllText(path));
			Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "b.1.tmp")));
		}

		static void Write(Stream s, string text)
		{
			byte[] b = Encoding.ASCII.GetBytes(text);
			s.Write(b, 0, b.Length);
		}
	}
}
