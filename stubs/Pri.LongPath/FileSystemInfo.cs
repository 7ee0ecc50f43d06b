// Stand-in for the unserved Pri.LongPath package: FileSystemInfo wraps a System.IO.FileSystemInfo.
using System;
using System.IO;

namespace Pri.LongPath
{
    public abstract class FileSystemInfo
    {
        protected FileSystemInfo(System.IO.FileSystemInfo info)
        {
            SysFileSystemInfo = info;
        }

        public System.IO.FileSystemInfo SysFileSystemInfo { get; }

        public string FullName => SysFileSystemInfo.FullName;
        public virtual string Name => SysFileSystemInfo.Name;
        public string Extension => SysFileSystemInfo.Extension;
        public virtual bool Exists => SysFileSystemInfo.Exists;

        public FileAttributes Attributes
        {
            get => SysFileSystemInfo.Attributes;
            set => SysFileSystemInfo.Attributes = value;
        }

        public DateTime CreationTime { get => SysFileSystemInfo.CreationTime; set => SysFileSystemInfo.CreationTime = value; }
        public DateTime CreationTimeUtc { get => SysFileSystemInfo.CreationTimeUtc; set => SysFileSystemInfo.CreationTimeUtc = value; }
        public DateTime LastWriteTime { get => SysFileSystemInfo.LastWriteTime; set => SysFileSystemInfo.LastWriteTime = value; }
        public DateTime LastWriteTimeUtc { get => SysFileSystemInfo.LastWriteTimeUtc; set => SysFileSystemInfo.LastWriteTimeUtc = value; }
        public DateTime LastAccessTime { get => SysFileSystemInfo.LastAccessTime; set => SysFileSystemInfo.LastAccessTime = value; }

        public virtual void Delete() => SysFileSystemInfo.Delete();
        public void Refresh() => SysFileSystemInfo.Refresh();
        public override string ToString() => SysFileSystemInfo.ToString();
    }
}
