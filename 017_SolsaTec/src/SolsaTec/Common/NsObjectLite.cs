/*
 * Plain immutable record of one namespace entry: parent directory path, name, directory flag,
 * mtime and size, with NsPath joining the directory and name.
 */
using Pri.LongPath;

namespace SolsaTec.Common
{
    public class NsObjectLite
    {
        private readonly string dirPath;
        private readonly string fileName;
        private readonly bool isDir;
        private readonly long mtime;
        private readonly long size;

        public NsObjectLite(string dirPath, string fileName, bool isDir, long mtime, long size)
        {
            this.dirPath = dirPath;
            this.fileName = fileName;
            this.isDir = isDir;
            this.mtime = mtime;
            this.size = size;
        }

        public string DirPath => dirPath;

        public string FileName => fileName;

        public bool IsDir => isDir;

        public long Mtime => mtime;

        public long Size => size;

        /// <summary>
        /// At the root path (compared case-insensitively) the name is appended directly; otherwise
        /// the separator is inserted between directory and name. A null DirPath throws here.
        /// </summary>
        public string NsPath => DirPath.Equals(Renlenia.Common.Constants.ND_ROOT_PATH, System.StringComparison.InvariantCultureIgnoreCase) ? DirPath + FileName : DirPath + Constants.ND_PATH_SEPARATOR + FileName;
    }
}
