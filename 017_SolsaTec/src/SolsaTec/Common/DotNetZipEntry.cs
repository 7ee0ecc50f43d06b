using ICSharpCode.SharpZipLib.Zip;

namespace SolsaTec.Common
{
    /// <summary>
    ///     打包 zip 过程中的条目元数据
    /// </summary>
    public class DotNetZipEntry
    {
        /// <summary>
        ///     构造一个 zip 打包的条目.
        /// </summary>
        /// <param name="name">条目的名称</param>
        /// <param name="isFile">是否将此条目写为文件</param>
        /// <param name="fileSourcePath">条目为文件时的源路径(如果需要将本地文件打包为 zip 文件)</param>
        public DotNetZipEntry(string name, bool isFile = false, string fileSourcePath = "")
        {
            Name = name;
            ZipEntry = new ZipEntry(name);
            IsFile = isFile;
            FileSourcePath = fileSourcePath;
        }

        /// <summary>
        ///     条目名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        ///     底层 ZipEntry
        /// </summary>
        public ZipEntry ZipEntry { get; private set; }

        /// <summary>
        ///     条目是否为文件,为 false 时会被当作目录处理
        /// </summary>
        public bool IsFile { get; private set; }

        /// <summary>
        ///     当条目为文件时的源路径
        /// </summary>
        public string FileSourcePath { get; private set; }

        /// <summary>
        /// 名称作为 zip 内路径,源路径在 Save 时才被打开,因此文件在添加后被删除会在保存时失败。
        /// </summary>
        public static DotNetZipEntry CreateFileEntry(string name, string fileSourcePath)
        {
            return new DotNetZipEntry(name, true, fileSourcePath);
        }

        /// <summary>
        /// 以 / 或 \ 结尾的名称原样使用,否则补 /,例如 "docs" 变为 "docs/",使 ZipEntry 被视为目录。
        /// </summary>
        public static DotNetZipEntry CreateDirectoryEntry(string name)
        {
            if (!name.EndsWith("/"))
            {
                if (!name.EndsWith("\\"))
                {
                    name = name + "/";
                }
            }
            // 目录条目没有源路径,保存时只写条目头。
            return new DotNetZipEntry(name);
        }
    }
}
