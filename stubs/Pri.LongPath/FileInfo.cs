// Stand-in for the unserved Pri.LongPath package: FileInfo hands on to System.IO.FileInfo.
using System.IO;

namespace Pri.LongPath
{
    public class FileInfo : FileSystemInfo
    {
        public FileInfo(string fileName) : this(new System.IO.FileInfo(fileName))
        {
        }

        internal FileInfo(System.IO.FileInfo info) : base(info)
        {
            SysFileInfo = info;
        }

        public System.IO.FileInfo SysFileInfo { get; }

        public long Length => SysFileInfo.Length;
        public string DirectoryName => SysFileInfo.DirectoryName;
        public DirectoryInfo Directory => SysFileInfo.Directory == null ? null : new DirectoryInfo(SysFileInfo.Directory);

        public bool IsReadOnly
        {
            get => SysFileInfo.IsReadOnly;
            set => SysFileInfo.IsReadOnly = value;
        }

        public FileStream Open(FileMode mode) => SysFileInfo.Open(mode);
        public FileStream Open(FileMode mode, FileAccess access) => SysFileInfo.Open(mode, access);
        public FileStream Open(FileMode mode, FileAccess access, FileShare share) => SysFileInfo.Open(mode, access, share);
        public FileStream OpenRead() => SysFileInfo.OpenRead();
        public FileStream OpenWrite() => SysFileInfo.OpenWrite();
        public FileStream Create() => SysFileInfo.Create();
        public void MoveTo(string destFileName) => SysFileInfo.MoveTo(destFileName);
        public FileInfo CopyTo(string destFileName) => new FileInfo(SysFileInfo.CopyTo(destFileName));
        public FileInfo CopyTo(string destFileName, bool overwrite) => new FileInfo(SysFileInfo.CopyTo(destFileName, overwrite));
    }
}
