/*
 * Records a downstream object command as JSON inside an NTFS alternate data stream of a local
 * file, and reads it back later to rebuild the command. Write serializes the command bean and
 * sandbox identifier into the PLACEHOLDER_ADS_DATA_STREAM stream, then copies the server modified
 * time onto the file. Read and FromJson reverse that, and ToCommand pairs the stored bean with a
 * sandbox whose identifier must match. IsPlaceholder accepts a file only when it exists, has zero
 * length and carries that stream. A second stream, PLACEHOLDER_ADS_THBN_STREAM, holds an optional
 * thumbnail.
 */
using log4net;
using Newtonsoft.Json;
using SolsaTec.Commands;
using SolsaTec.Shared;
using SolsaTec.Shared.Exceptions;
using SyvoNor.Shared.DavProtocol.Utils;
using SyvoNor.Shared.Utils;
using SyvoNor.Utils;
using Pri.LongPath;
using System;

namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class EvroTorPlaceholder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EvroTorPlaceholder));

        [JsonProperty("sandboxId")]
        public SandboxIdentifier SandboxId { get; set; }

        [JsonProperty("cmdBean")]
        public DownstreamObjectEntityBean CmdBean;

        /// <summary>
        /// Gives JSON deserialization a parameterless way in; other code goes through the command
        /// constructor.
        /// </summary>
        [JsonConstructor]
        private EvroTorPlaceholder() { }

        public EvroTorPlaceholder(DownstreamObjectCommand cmd)
        {
            this.CmdBean = cmd.ToBean();

            SandboxId = cmd.RenleniaPath.Sandbox.Identifier;
        }
        /// <summary>
        /// Takes the size from the stored bean, because a file that IsPlaceholder accepts is zero
        /// length on disk.
        /// </summary>
        public long OriginalFileSize { get { return CmdBean.size; } }

        private string ToJson()
        {
            return JsonUtils.SerializeObject(this);
        }

        public static EvroTorPlaceholder FromJson(string json)
        {
            return JsonUtils.DeserializeObject<EvroTorPlaceholder>(json);
        }

        public DownstreamObjectCommand ToCommand(NSSandbox sandbox)
        {
            // Rejects a sandbox whose identifier (id plus magic) differs from the one recorded at
            // write time, so a stream copied into another sandbox does not turn into a command
            // there.
            Preconditions.CheckArgument(sandbox.Identifier.Equals(SandboxId), "Inconsistent SandboxId");
            return new DownstreamObjectCommand(sandbox, CmdBean);
        }


        public static bool IsPlaceholder(string absPath)
        {
            if (string.IsNullOrEmpty(absPath))
            {
                return false;
            }
            var size = 0L;
            // Paths longer than 256 characters go through Pri.LongPath, and shorter ones use
            // System.IO. In both cases a missing file returns false before any stream is opened.
            if (absPath.Length > 256)
            {
                var file = new Pri.LongPath.FileInfo(absPath);
                if (file.Exists)
                {
                    size = file.Length;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                var file = new System.IO.FileInfo(absPath);
                if (file.Exists)
                {
                    size = file.Length;
                }
                else
                {
                    return false;
                }
            }
            // size == 0 is not necessary, just for better performance.
            return size == 0 && NTFSUtils.IsAdsStreamExists(absPath, PLACEHOLDER_ADS_DATA_STREAM);
        }


        public static EvroTorPlaceholder Read(string absPath)
        {
            if (string.IsNullOrEmpty(absPath))
            {
                return null;
            }
            (var success, var placeholderData) = NTFSUtils.ReadAdsString(absPath, PLACEHOLDER_ADS_DATA_STREAM);
            if (success)
            {
                return FromJson(placeholderData);
            }

            throw new PlaceholderDataCorruptedException();
        }

        public static bool IsAdsValid(string absPath)
        {
            if (string.IsNullOrEmpty(absPath))
            {
                return false;
            }
            var (success, placeholderData) = NTFSUtils.ReadAdsString(absPath, PLACEHOLDER_ADS_DATA_STREAM);
            return success;
        }

        private void SetPlaceholderFileLastModifiedTime(string absPath)
        {
            var exAttr = this.CmdBean.exAttr;
            // If the attribute is missing or its time is zero or less, the file keeps the time the
            // file system gave it.
            if (exAttr == null || exAttr.ModifiedTimeInSeconds <= 0)
            {
                return;
            }

            try
            {
                File.SetLastWriteTime(absPath, DateTimeUtils.UnixEpochSecondsToLocalTime(exAttr.ModifiedTimeInSeconds));
            }
            catch (Exception e)
            {
                Log.Info("SetLastWriteTime failed, file path = " + absPath, e);
            }
        }

        public bool Write(string absPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "filepath is null!");
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), "Path is expected to be absolute ! filepath is :" + absPath + "!");
            var json = ToJson();
            // An empty JSON string short-circuits to false without touching the file, and the time
            // is set only after the stream write succeeds.
            var ret = !string.IsNullOrEmpty(json) && NTFSUtils.WriteAdsString(absPath, PLACEHOLDER_ADS_DATA_STREAM, json);
            if (ret)
            {
                SetPlaceholderFileLastModifiedTime(absPath);
            }
            return ret;
        }

        public static bool Write(string absPath, DownstreamObjectCommand cmd)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(absPath), "filepath is null!");
            Preconditions.CheckArgument(Path.IsPathRooted(absPath), "Path is expected to be absolute ! filepath is :" + absPath + "!");
            // Checks the path before building the instance, so a bad path fails before cmd.ToBean
            // runs.
            return new EvroTorPlaceholder(cmd).Write(absPath);
        }

        public static System.IO.FileStream ReadAdsThumbnailStream(string absPath)
        {
            // The returned stream is not disposed here; the caller owns it.
            return NTFSUtils.ReadAdsStream(absPath, PLACEHOLDER_ADS_THBN_STREAM);
        }

        public static bool WriteThumbnailAdsStream(string absPath, System.IO.Stream tblStream)
        {
            return NTFSUtils.WriteAdsStream(absPath, PLACEHOLDER_ADS_THBN_STREAM, tblStream);
        }

        public static bool HasThumbnailAdsStream(string absPath)
        {
            // Opens the stream only to test for it and disposes it at once; a null result means
            // there is no thumbnail stream.
            using (var x = NTFSUtils.ReadAdsStream(absPath, PLACEHOLDER_ADS_THBN_STREAM))
                return x != null;
        }


        public static bool DeletePlaceholderAds(string absPath)
        {
            return NTFSUtils.DeleteAds(absPath, PLACEHOLDER_ADS_DATA_STREAM);
        }
    }
}
