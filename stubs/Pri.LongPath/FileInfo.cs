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

        public FileStream Create() => SysFileInfo.Create();
        public void MoveTo(string destFileName) => SysFileInfo.MoveTo(destFileName);
    }
}
