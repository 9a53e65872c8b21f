/*
 * Writes go to a temporary file next to the target. Committing closes that file, moves any
 * existing target to a backup name and then moves the temporary file into place. Because Close
 * commits, closing a stream normally publishes its data, while Rollback closes and deletes the
 * temporary file instead. After either one, stm is null and the Stream members that go through
 * BaseStreamOrThrow throw ObjectDisposedException.
 */
namespace Solveto.IO {
    using System;
    using System.IO;


    public class TransactionalFileStream : System.IO.Stream {
        /// <summary>
        /// A null value means the transaction has already been committed or rolled back; Commit and
        /// Rollback both use it to become no-ops.
        /// </summary>
        FileStream stm;
        FileInfo file;

        public TransactionalFileStream(string path)
            : this(new FileInfo(path)) {
        }
        public TransactionalFileStream(FileInfo file) {
            this.file = file;
            string tmp = TemporaryFilePath;
            // The temporary file lives in the target's directory, so that directory must exist
            // before the file is opened. FileMode.Create truncates any temporary file left from an
            // earlier run.
            Directory.CreateDirectory(this.file.DirectoryName);
            this.stm = new FileStream(tmp, FileMode.Create);
        }

        // Stream
        public override bool CanRead { get { return BaseStreamOrThrow.CanRead; } }
        public override bool CanSeek { get { return BaseStreamOrThrow.CanSeek; } }
        public override bool CanWrite { get { return BaseStreamOrThrow.CanWrite; } }
        public override long Length { get { return BaseStreamOrThrow.Length; } }
        public override long Position {
            get { return BaseStreamOrThrow.Position; }
            set { BaseStreamOrThrow.Position = value; }
        }

        public override void Close() {
            // commit transaction
            Commit();
            // If Commit throws, base.Close is skipped, but the transaction has already been rolled
            // back by then.
            base.Close();
        }
        public override void Flush() {
            BaseStreamOrThrow.Flush();
        }
        public override long Seek(long offset, SeekOrigin origin) {
            return BaseStreamOrThrow.Seek(offset, origin);
        }
        public override void SetLength(long value) {
            BaseStreamOrThrow.SetLength(value);
        }
        public override int Read(byte[] buffer, int offset, int count) {
            return BaseStreamOrThrow.Read(buffer, offset, count);
        }
        public override void Write(byte[] buffer, int offset, int count) {
            BaseStreamOrThrow.Write(buffer, offset, count);
        }

        private FileStream BaseStreamOrThrow {
            get {
                if (stm == null)
                    throw new ObjectDisposedException("Stream");
                return stm;
            }
        }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string Name {
            get { return file.Name; }
        }
        /// <summary>
        /// Commits a transaction and allows another transaction to occur.
        /// </summary>
        public void Commit() {
            if (stm == null)    // ya se hizo el commit
                return; 
            string tmp = stm.Name;
            string path = file.FullName;
            try {
                // The temporary file must be closed before it can be moved.
                stm.Close();
                this.RotateBackup();
                File.Move(tmp, path);
                // This refreshes the cached FileInfo, so Exists and the other properties describe
                // the file just moved in.
                file.Refresh();
                stm = null;
            } catch {
                // The temporary file is deleted. If the backup move succeeded and the final move
                // failed, the previous content remains only at the backup path.
                Rollback();
                throw;
            }
        }
        /// <summary>
        /// Rolls a transaction back.
        /// </summary>
        public void Rollback() {
            if (stm == null)    // ya se hizo el rollback
                return;
            string tmp = stm.Name;
            try {
                // Close errors are swallowed so that the state is always cleared and the delete is
                // still attempted.
                stm.Close();
            } catch {
            }
            stm = null;
            try {
                File.Delete(tmp);
            } catch {
            }
        }

        private void RotateBackup() {
            if (file.Exists) {
                string backupPath = BackupPath;
                // Only one backup generation is kept: the previous backup is deleted, and
                // File.Delete does not fail when that file is absent.
                File.Delete(backupPath);
                File.Move(file.FullName, backupPath);
            }
        }

        private string TemporaryFilePath {
            get {
                // "a.txt" becomes "a.txt.tmp", so targets that differ only in extension never share one.
                return file.FullName + ".tmp";
            }
        }
        private string BackupPath {
            get {
                // Inserts ".1" before the extension: "a.txt" becomes "a.1.txt", and "a" without an
                // extension becomes "a.1".
                return Path.ChangeExtension(file.FullName, ".1" + file.Extension);
            }
        }
    }
}
