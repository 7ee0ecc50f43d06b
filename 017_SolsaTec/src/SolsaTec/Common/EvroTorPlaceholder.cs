/*
 * Keeps placeholder metadata for a synced file, namely the sandbox identifier and the remote
 * entity bean of a download command, as JSON in an NTFS alternate data stream, and reads it back
 * to rebuild a DownstreamObjectCommand. IsPlaceholder decides whether a path is a placeholder.
 * With cloud files enabled it defers to the cloud file layer and converts a legacy placeholder (a
 * zero-length file carrying the placeholder stream) into a cloud file placeholder on the spot;
 * otherwise only the legacy test applies. Read falls back to the on-demand population table when
 * cloud files are enabled and the stream is absent. Thumbnails live in a separate stream with
 * their own read, write and check helpers.
 */
using SolsaTec.Commands;
using Renlenia.Common;
using Renlenia.Common.Exceptions;
using Renlenia.StorageProvider;
using Renlenia.StorageProvider.Models;
using log4net;
using Newtonsoft.Json;
using SolsaTec.DAO;
using SyvoNor.Utils;
using Path = Pri.LongPath.Path;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FileInfo = Pri.LongPath.FileInfo;
using File = Pri.LongPath.File;

namespace SolsaTec.Common
{
    /// <summary>
    /// Renlenia ADS存储格式
    /// ADS存储文件同步占位元数据
    /// 
    /// 第二次更新文件状态更新，以后会取代NSSyncFingerprint
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EvroTorPlaceholder
    {
        /// <summary>
        /// Also used by RestoreFromOnDemandPopulationTable to rebuild a placeholder from a database
        /// row.
        /// </summary>
        [JsonConstructor]
        public EvroTorPlaceholder(SandboxIdentifier identifier, DownstreamObjectEntityBean bean)
        {
            SandboxId = identifier;
            CmdBean = bean;
        }

        /// <summary>
        /// The bean comes from cmd.ToBean() and the identifier from the command's sandbox, so the
        /// stored placeholder can later be turned back into an equivalent command.
        /// </summary>
        public EvroTorPlaceholder(DownstreamObjectCommand cmd)
        {
            CmdBean = cmd.ToBean();
            SandboxId = cmd.RenleniaPath.Sandbox.Identifier;
        }

        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(EvroTorPlaceholder));

        /// <summary>
        /// 记录Db文件的sid
        /// </summary>
        [JsonProperty("sandboxId")]
        public SandboxIdentifier SandboxId { get; private set; }

        /// <summary>
        /// 远程具体文件的实体数据
        /// </summary>
        [JsonProperty("cmdBean")]
        [JsonConverter(typeof(TimestampedObjectEntityBean.Converter))]
        public DownstreamObjectEntityBean CmdBean { get; private set; }

        /// <summary>
        /// This is the remote size recorded in the bean, not the local length; a legacy placeholder
        /// on disk has length zero.
        /// </summary>
        public long OriginalFileSize => CmdBean.size;

        private string ToJson()
        {
            return JsonUtils.SerializeObject(this);
        }

        /// <summary>
        /// Only JsonReaderException is turned into PlaceholderDataCorruptedException; any other
        /// exception from deserialization propagates unchanged.
        /// </summary>
        private static EvroTorPlaceholder FromJson(string json)
        {
            try
            {
                return JsonUtils.DeserializeObject<EvroTorPlaceholder>(json);
            }
            catch (JsonReaderException e)
            {
                Log.Info("占位符JSON反序列化异常: " + json, e);
                throw new PlaceholderDataCorruptedException();
            }
        }

        /// <summary>
        /// Preconditions rejects a sandbox whose identifier differs from the stored one, so a
        /// placeholder cannot be replayed into a different sandbox.
        /// </summary>
        public DownstreamObjectCommand ToCommand(NSSandbox sandbox)
        {
            Preconditions.CheckArgument(sandbox.Identifier.Equals(SandboxId),
                "Sandbox not match");

            return new DownstreamObjectCommand(sandbox, CmdBean);
        }

        public static bool IsAdsExists(String absPath)
        {
            return NTFSUtils.IsAdsStreamExists(absPath, NTFSUtils.RENLENIA_PLACE_HOLDER_ADS_STREAM_NAME);
        }

        /// <summary>
        /// A legacy placeholder is an existing file of length zero that carries the placeholder
        /// stream; a missing file or any non-zero size gives false.
        /// </summary>
        private static bool IsLegacyPlaceholder(String absPath)
        {
            if (string.IsNullOrEmpty(absPath))
            {
                return false;
            }

            long size;
            // 避开超出最大路径长度异常，使用长路径库
            if (absPath.Length > 256)
            {
                var finfo = new FileInfo(absPath);

                if (finfo.Exists)
                {
                    size = finfo.Length;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                var finfo = new System.IO.FileInfo(absPath);
                if (finfo.Exists)
                {
                    size = finfo.Length;
                }
                else
                {
                    return false;
                }
            }

            if (size == 0)
            {
                return IsAdsExists(absPath);
            }

            return false;
        }

        public static bool IsPlaceholder(string absPath)
        {
            if (string.IsNullOrEmpty(absPath))
            {
                return false;
            }
            if (CloudFileUtils.IsCloudFileEnabled)
            {
                if (CloudFileUtils.IsCloudFileItem(absPath))
                {
                    // For items already handled by the cloud file layer, the answer depends only
                    // on whether the item is a sparse placeholder; the stream is not consulted.
                    return CloudFileUtils.IsSparsePlaceholder(absPath);
                }
                else
                {
                    if (IsLegacyPlaceholder(absPath))
                    {
                        // 将传统的占位符文件转换为云文件API的替代数据流文件
                        return TryConvertLegacyPlaceholderToCloudFile(absPath);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return IsLegacyPlaceholder(absPath);
            }
        }
        /// <summary>
        /// Reads the legacy metadata, creates a cloud file placeholder with the local creation and
        /// write times and the original remote size, then writes the metadata back to the same
        /// path. Corrupted metadata causes the file to be deleted and false to be returned; other
        /// exceptions propagate to the caller.
        /// </summary>
        private static bool TryConvertLegacyPlaceholderToCloudFile(string absPath)
        {
            try
            {
                var info = Read(absPath);
                var f = new FileInfo(absPath);
                CloudFileService.CreateFile(new CloudFilePlaceholderCreateInfo
                {
                    CTime = f.CreationTime,
                    FileId = 0,
                    FullPath = absPath,
                    IsDir = false,
                    MTime = f.LastWriteTime,
                    Size = info.OriginalFileSize
                });

                // 将源占位符的数据元数据写入云文件占位符的同名ADS
                bool _ = info.Write(absPath, true);

                return true;
            }
            catch(PlaceholderDataCorruptedException)
            {
                Log.Warn($"[转换本地占位符]本地占位符 {absPath} 可能已经损坏");
                IOUtils.DeleteFileQuietly(absPath);
                return false;
            }
        }

        /// <summary>
        /// With cloud files enabled and no placeholder stream, the metadata comes from the database
        /// instead. Otherwise a failed stream read throws PlaceholderDataCorruptedException, so
        /// this method never returns null for a read failure.
        /// </summary>
        public static EvroTorPlaceholder Read(string absPath)
        {
            if (CloudFileUtils.IsCloudFileEnabled)
            {
                if (!IsAdsExists(absPath))
                {
                    return RestoreFromOnDemandPopulationTable(absPath);
                }
            }
            var (readStatus, value) = NTFSUtils.ReadAdsString(absPath, NTFSUtils.RENLENIA_PLACE_HOLDER_ADS_STREAM_NAME);
            if (readStatus)
            {
                return FromJson(value);
            }
            else
            {
                Log.Info($"[读取占位符数据] 读取 {absPath} 的占位符数据失败，源数据 {value}");
                throw new PlaceholderDataCorruptedException();
            }
        }

        /// <summary>
        /// Resolves the path to its cloud placeholder file ID, then loads the sandbox identifier
        /// and bean stored under that row ID.
        /// </summary>
        private static EvroTorPlaceholder RestoreFromOnDemandPopulationTable(string absPath)
        {
            var fileId = CloudFileService.GetPlaceholderFileId(absPath);
            var (sid, bean) = OnDemandPopulationDAO.GetByRowId(fileId);
            // The object casts force reference comparison with null, bypassing any == operator
            // defined on these types.
            if ((object)sid == null || (object)bean == null)
            {
                Log.Info($"[从OnDemandFileId中取回占位符] 占位符路径： {absPath} 不具备数据库的id记录 {fileId}");
                throw new PlaceholderDataCorruptedException();
            }
            else
            {
                return new EvroTorPlaceholder(sid, bean);
            }
        }

        /// <summary>
        /// Only checks that the stream can be read; it does not check that the content parses as
        /// JSON.
        /// </summary>
        public static bool IsAdsValid(string absPath)
        {
            if (string.IsNullOrEmpty(absPath))
            {
                return false;
            }
            var (readStatus, _) = NTFSUtils.ReadAdsString(absPath, NTFSUtils.RENLENIA_PLACE_HOLDER_ADS_STREAM_NAME);
            return readStatus;
        }

        /// <summary>
        /// Uses exAttr.ModifiedTimeInSeconds when it is positive, otherwise TimestampOf(CmdBean).
        /// For example, exAttr 0 with a bean timestamp of 0 leaves the file time untouched.
        /// Exceptions are logged and swallowed so a failed time update never fails the write.
        /// </summary>
        private void SetPlaceholderFileLastModifiedTime(string absPath)
        {
            try
            {
                var exAttr = CmdBean.exAttr;
                var lastModifiedTime = exAttr != null && exAttr.ModifiedTimeInSeconds > 0
                    ? exAttr.ModifiedTimeInSeconds
                    : TimestampedObjectEntityBean.TimestampOf(CmdBean);
                if (lastModifiedTime <= 0)
                {
                    return;
                }
                // The value is in Unix epoch seconds and is converted to local time before being
                // applied.
                File.SetLastWriteTime(absPath, DateTimeUtils.UnixEpochSecondsToLocalTime(lastModifiedTime));
            }
            catch (Exception e)
            {
                Log.Info($"设置{absPath}的最后修改时间异常", e);
            }
        }

        /// <summary>
        /// 写入一个影子文件
        /// </summary>
        public bool Write(string absPath, bool deferCloseHandle = false)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "Param");
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), "path " + absPath + " is invalid");
            var json = ToJson();
            bool result;
            // Empty JSON yields false without touching the file.
            if (!string.IsNullOrEmpty(json))
            {
                result = NTFSUtils.WriteAdsString(absPath,
                        NTFSUtils.RENLENIA_PLACE_HOLDER_ADS_STREAM_NAME,
                        json, deferCloseHandle);
            }
            else
            {
                result = false;
            }
            // The write time is set only after the stream has been written successfully.
            if (result)
            {
                SetPlaceholderFileLastModifiedTime(absPath);
            }
            return result;
        }

        /// <summary>
        /// Same sequence as Write, but asynchronous and cancellable; there is no deferCloseHandle
        /// option here.
        /// </summary>
        public async Task<bool> WriteAsync(string absPath, CancellationToken cancellationToken)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "Param");
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), "path " + absPath + " is invalid");
            var json = ToJson();
            bool result;
            if (!string.IsNullOrEmpty(json))
            {
                result = await NTFSUtils.WriteAdsStringAsync(absPath,
                        NTFSUtils.RENLENIA_PLACE_HOLDER_ADS_STREAM_NAME,
                        json, cancellationToken);
            }
            else
            {
                result = false;
            }
            if (result)
            {
                SetPlaceholderFileLastModifiedTime(absPath);
            }
            return result;
        }

        /// <summary>
        /// Builds the placeholder from the command and writes it with deferCloseHandle set to true.
        /// </summary>
        public static bool Write(string absPath, DownstreamObjectCommand cmd)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "Param");
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), "path " + absPath + " is invalid");
            var placeholder = new EvroTorPlaceholder(cmd);
            return placeholder.Write(absPath, true);
        }

        /// <summary>
        /// 读取缩略图
        /// </summary>
        public static FileStream ReadAdsThumbnailStream(String absPath)
        {
            return NTFSUtils.ReadAdsStream(absPath, NTFSUtils.RENLENIA_THUMBNAIL_ADS_STREAM_NAME);
        }

        /// <summary>
        /// 写入缩略图信息
        /// </summary>
        public static bool WriteThumbnailAdsStream(string absPath, Stream tblStream)
        {
            // With cloud files on, the UTC last-write time is saved before the thumbnail stream is
            // written and restored afterwards, so the file keeps its earlier write time; the item
            // is then marked in sync. The return value reflects only the stream write.
            if (CloudFileUtils.IsCloudFileEnabled)
            {
                var time = File.GetLastWriteTimeUtc(absPath);
                var written = NTFSUtils.WriteAdsStream(absPath, NTFSUtils.RENLENIA_THUMBNAIL_ADS_STREAM_NAME, tblStream);
                File.SetLastWriteTimeUtc(absPath, time);
                var result = CloudFileService.TrySetInSyncState(absPath, true);
                return written;
            } else
            {
                return NTFSUtils.WriteAdsStream(absPath, NTFSUtils.RENLENIA_THUMBNAIL_ADS_STREAM_NAME, tblStream);
            }
            
        }

        public static bool HasValidThumbnailAdsStream(String absPath)
        {
            using (var fs = NTFSUtils.ReadAdsStream(absPath, NTFSUtils.RENLENIA_THUMBNAIL_ADS_STREAM_NAME))
            {
                // A null stream makes fs?.Length null, and null > 0 is false; a using block
                // accepts a null resource.
                return fs?.Length > 0;
            }
        }

        /// <summary>
        /// 删除一个Placeholder ADS
        /// </summary>
        public static bool DeletePlaceholderAds(string absPath)
        {
            // Removes only the placeholder stream; the thumbnail stream is left in place.
            return NTFSUtils.DeleteAds(absPath, NTFSUtils.RENLENIA_PLACE_HOLDER_ADS_STREAM_NAME);
        }
    }
}
