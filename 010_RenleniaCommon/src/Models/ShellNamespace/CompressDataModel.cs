using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SyvoNor.Utils;

namespace Renlenia.Common.Models.ShellNamespace {
    /// <summary>
    /// 保存压缩文件所需的信息
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CompressDataModel {
        [JsonConstructor]
        private CompressDataModel() {
        }

        /// <summary>
        /// 包含压缩文件及文件夹的构造函数
        /// </summary>
        public CompressDataModel(List<string> compressFiles, List<string> compressFolders) {
            // At least one list must be non-null. An empty list passes this check but leaves
            // IsValid false.
            Preconditions.CheckNotNull(compressFiles != null || compressFolders != null,
                "Compress data is null.");

            CompressFiles = compressFiles;
            CompressFolders = compressFolders;
            // Starts unpinned. The setter is private, so apart from this class only JSON loading
            // can set it.
            PinToDisk = false;
        }

        /// <summary>
        /// 压缩文件列表
        /// </summary>
        [JsonProperty("compressFiles")]
        public List<string> CompressFiles { get; private set; }

        /// <summary>
        /// 压缩文件夹列表
        /// </summary>
        [JsonProperty("compressFolders")]
        public List<string> CompressFolders { get; private set; }

        [JsonProperty("pinToDisk")]
        public bool PinToDisk { get; private set; }

        /// <summary>
        /// The folder the items were selected in (the shell sends no parent): that of the first
        /// folder, or of the first file if there are no folders, as the download dialog names the
        /// job. Null when there is no item.
        /// </summary>
        public string Parent {
            get {
                var first = (CompressFolders != null && CompressFolders.Any())
                    ? CompressFolders.First()
                    : CompressFiles?.FirstOrDefault();
                return first == null ? null : System.IO.Path.GetDirectoryName(first);
            }
        }

        public bool IsValid {
            get {
                return (CompressFiles != null && CompressFiles.Any()) ||
                       (CompressFolders != null && CompressFolders.Any());
            }
        }

        public override int GetHashCode() {
            var hashCode = 398001930;
            hashCode = hashCode * -1521134295 + GetOrderIndependentHashCode(CompressFiles);
            hashCode = hashCode * -1521134295 + GetOrderIndependentHashCode(CompressFolders);
            return hashCode;
        }

        /// <summary>
        /// A product of element hashes does not depend on order: hashes 3 and 5 give 17*3*5 = 255
        /// either way. Zero hashes are skipped so one cannot zero the result, and overflow wraps by
        /// default.
        /// </summary>
        private static int GetOrderIndependentHashCode<T>(IEnumerable<T> source) {
            return (source ?? Enumerable.Empty<T>())
                .Select(element => EqualityComparer<T>.Default.GetHashCode(element))
                .Where((h) => h != 0)
                .Aggregate(17, (current, h) => current * h);
        }
    }
}
