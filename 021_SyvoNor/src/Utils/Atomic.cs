using System;
using System.IO;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Reads and replaces whole files so that a reader never sees half a write: a write goes to a
    /// temporary file beside the target, which then replaces it. Calls through one instance are
    /// serialized.
    /// </summary>
    public class Atomic
    {
        private const string TEMP_SUFFIX = ".tmp";

        private readonly object syncRoot = new object();

        /// <summary>
        /// Hands the file's content to the reader; a missing file is not an error (nothing is
        /// read).
        /// </summary>
        public void Read(string path, Action<Stream> reader)
        {
            lock (syncRoot)
            {
                if (!File.Exists(path))
                {
                    return;
                }
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    reader(stream);
                }
            }
        }

        public void Write(string path, Action<Stream> writer)
        {
            Write(path, writer, false);
        }

        /// <summary>
        /// Replaces the file with what the writer writes; with flushToDisk the data is on the disk
        /// before the file is replaced.
        /// </summary>
        public void Write(string path, Action<Stream> writer, bool flushToDisk)
        {
            lock (syncRoot)
            {
                DirectoryUtils.PrepareEnvironmentForCreatingFile(path);
                string temp = path + TEMP_SUFFIX;
                using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    writer(stream);
                    stream.Flush(flushToDisk);
                }
                if (File.Exists(path))
                {
                    File.Replace(temp, path, null);
                }
                else
                {
                    File.Move(temp, path);
                }
            }
        }
    }
}
