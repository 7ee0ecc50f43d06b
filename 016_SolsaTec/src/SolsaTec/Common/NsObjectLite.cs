/*
 * Immutable record of one listed entry: parent directory path, name, directory flag, modified time
 * and size. NsPath joins the parent and the name with a slash.
 */
using System;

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

        public string DirPath
        {
            get
            {
                return this.dirPath;
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        public bool IsDir
        {
            get
            {
                return this.isDir;
            }
        }

        public long Mtime
        {
            get
            {
                return this.mtime;
            }
        }

        public long Size
        {
            get
            {
                return this.size;
            }
        }

        public string NsPath
        {
            get
            {
                // DirPath "/" with name "a.txt" gives "/a.txt", and DirPath "/docs" gives
                // "/docs/a.txt". A null DirPath throws NullReferenceException.
                if (this.DirPath.Equals("/", StringComparison.InvariantCultureIgnoreCase))
                {
                    //if dirPath is root dir, then we must not append "/" to it.
                    return this.DirPath + this.FileName;
                }
                else
                {
                    return this.DirPath + "/" + this.FileName;
                }
            }
        }
    }
}
