// Stand-in for the unserved Pri.LongPath package: DirectoryInfo hands on to System.IO.DirectoryInfo.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pri.LongPath
{
    public class DirectoryInfo : FileSystemInfo
    {
        public DirectoryInfo(string path) : this(new System.IO.DirectoryInfo(path))
        {
        }

        internal DirectoryInfo(System.IO.DirectoryInfo info) : base(info)
        {
            SysDirectoryInfo = info;
        }

        public System.IO.DirectoryInfo SysDirectoryInfo { get; }

        public DirectoryInfo Parent => SysDirectoryInfo.Parent == null ? null : new DirectoryInfo(SysDirectoryInfo.Parent);

        public void Create() => SysDirectoryInfo.Create();
        public void Delete(bool recursive) => SysDirectoryInfo.Delete(recursive);
        public void MoveTo(string destDirName) => SysDirectoryInfo.MoveTo(destDirName);

        public FileInfo[] GetFiles() => SysDirectoryInfo.GetFiles().Select(f => new FileInfo(f)).ToArray();
        public FileInfo[] GetFiles(string searchPattern, SearchOption searchOption) => SysDirectoryInfo.GetFiles(searchPattern, searchOption).Select(f => new FileInfo(f)).ToArray();
        public DirectoryInfo[] GetDirectories() => SysDirectoryInfo.GetDirectories().Select(d => new DirectoryInfo(d)).ToArray();
        public DirectoryInfo[] GetDirectories(string searchPattern, SearchOption searchOption) => SysDirectoryInfo.GetDirectories(searchPattern, searchOption).Select(d => new DirectoryInfo(d)).ToArray();
        public FileSystemInfo[] GetFileSystemInfos() => SysDirectoryInfo.GetFileSystemInfos().Select(Wrap).ToArray();
        public IEnumerable<FileInfo> EnumerateFiles(string searchPattern, SearchOption searchOption) => SysDirectoryInfo.EnumerateFiles(searchPattern, searchOption).Select(f => new FileInfo(f));

        private static FileSystemInfo Wrap(System.IO.FileSystemInfo info)
        {
            return info is System.IO.DirectoryInfo d ? (FileSystemInfo)new DirectoryInfo(d) : new FileInfo((System.IO.FileInfo)info);
        }
    }
}
