/*
 * Records a snapshot of one file's identity (sandbox ID, the path string from ToRenleniaPath, a
 * version number, and the file's UTC last-write and creation ticks) and keeps it as JSON in an
 * NTFS alternate data stream on that file. WriteToNTFSAds stores the snapshot, Read loads and
 * parses it, and Remove deletes the stream. IsDerivedFile then checks a loaded snapshot against a
 * path and a version.
 */
using log4net;
using Newtonsoft.Json;
using SyvoNor.Utils;
using System;
using System.IO;
using Pri.LongPath;
using FileInfo = Pri.LongPath.FileInfo;
using RenleniaPath = SolsaTec.Common.RenleniaPath;

namespace SolsaTec.Common
{
    /// <summary>
    /// Opt-in serialization means only the five fields marked JsonProperty go into the JSON; the
    /// static logger is left out.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EvroTorFingerprint
    {
        [JsonProperty]
        private string renleniaPath;

        [JsonProperty]
        private long version;
        [JsonProperty]
        private long sandboxId;

        [JsonProperty]
        private long lastWriteTimeUTCTicks;
        [JsonProperty]
        private long createTimeUTCTicks;
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(EvroTorFingerprint));

        /// <summary>
        /// Lets the JSON deserializer create an empty instance and fill the private fields from the
        /// stream contents.
        /// </summary>
        [JsonConstructor]
        private EvroTorFingerprint()
        {
        }

        /// <summary>
        /// The timestamps are copied from fileInfo at this moment, so later changes to the file are
        /// not reflected in the snapshot.
        /// </summary>
        public EvroTorFingerprint(RenleniaPath nsPath, long version, FileInfo fileInfo)
        {
            sandboxId = nsPath.Sandbox.ID;
            renleniaPath = nsPath.ToRenleniaPath();
            this.version = version;
            lastWriteTimeUTCTicks = fileInfo.LastWriteTimeUtc.Ticks;
            createTimeUTCTicks = fileInfo.CreationTimeUtc.Ticks;
        }

        private string ToJson()
        {
            return JsonUtils.SerializeObject(this);
        }

        public static EvroTorFingerprint FromJson(String json)
        {
            return JsonUtils.DeserializeObject<EvroTorFingerprint>(json);
        }

        public static EvroTorFingerprint Read(RenleniaPath path)
        {
            var (readStatus, value) = NTFSUtils.ReadAdsString(path.ToAbsolutePath(),
                NTFSUtils.RENLENIA_V1_FINGERPRINT_ADS_STREAM_NAME);
            // A failed stream read gives null, just like unparseable JSON below, so callers cannot
            // tell a missing stream from a damaged one.
            if (!readStatus) return null;
            try
            {
                return FromJson(value);
            }
            catch (Exception e)
            {
                // Any parse exception is logged together with the raw stream text and then
                // swallowed.
                log.Error("配置信息损伤: " + value, e);
                return null;
            }
        }
        public bool WriteToNTFSAds(string absPath)
        {
            return NTFSUtils.WriteAdsString(absPath,
                    NTFSUtils.RENLENIA_V1_FINGERPRINT_ADS_STREAM_NAME,
                    ToJson());
        }

        /// <summary>
        /// Returns true only when the sandbox ID matches, the path string matches exactly, and the
        /// stored version is at least the requested one; with stored version 5, asking for 3 gives
        /// true and asking for 6 gives false.
        /// </summary>
        public bool IsDerivedFile(RenleniaPath path, long version)
        {
            if (sandboxId == path.Sandbox.ID)
            {
                if (path.ToRenleniaPath().Equals(renleniaPath))
                {
                    return this.version >= version;
                }
            }
            return false;
        }

        public static void Remove(RenleniaPath path)
        {
            var adsRemoved = NTFSUtils.DeleteAds(path.ToAbsolutePath(), NTFSUtils.RENLENIA_V1_FINGERPRINT_ADS_STREAM_NAME);
        }

        public string RenleniaPath => renleniaPath;
        public long Version => version;

        public long SandboxId => sandboxId;

        public long LastWriteTimeUTCTicks => lastWriteTimeUTCTicks;

        public long CreateTimeUTCTicks => createTimeUTCTicks;
    }
}
