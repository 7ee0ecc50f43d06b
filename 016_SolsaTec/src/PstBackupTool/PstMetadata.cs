/*
 * Declares the Json.NET-serializable records used for PST backup bookkeeping. PstMetadatas is a
 * string-keyed collection of per-file metadata. Each PstMetadata holds the file's size, a
 * timestamp, an MD5 in Base64, its chunks keyed by int, and a separate int-to-long ChunksVersions
 * map. Each chunk record carries its order, file names, size, version, timestamp and whether its
 * last upload succeeded. VersionNum wraps a single long version.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace PstBackupTool
{
    [JsonObject]
    public class PstMetadatas
    {
        public Dictionary<string, PstMetadata> Metadatas = new Dictionary<string, PstMetadata>();
    }

    [JsonObject]
    public class PstMetadata
    {
        /// <summary>
        /// Both dictionaries are created at declaration, so a newly constructed instance has empty
        /// maps rather than null ones.
        /// </summary>
        public Dictionary<int, long> ChunksVersions = new Dictionary<int, long>();
        public Dictionary<int, PstChunkMetaData> Chunks = new Dictionary<int, PstChunkMetaData>();
        public PstMetadata()
        {
        }
        public string FilePath
        {
            get;
            set;
        }
        public long FileSize
        {
            get;
            set;
        }
        public string RenleniaDir
        {
            get;
            set;
        }
        public long LastestUpdateTs
        {
            get;
            set;
        }
        public string Md5Base64
        {
            get;
            set;
        }
    }

    [JsonObject]
    public class PstChunkMetaData
    {
        public PstChunkMetaData()
        {
        }
        public int Order
        {
            get;
            set;
        }
        public string ChunkFileName
        {
            get;
            set;
        }
        public string LocalFilePath
        {
            get;
            set;
        }
        public long FileSize
        {
            get;
            set;
        }
        public long Version
        {
            get;
            set;
        }
        public long LastestUpdateTs
        {
            get;
            set;
        }
        public bool LastestUploadSuccess
        {
            get;
            set;
        }
    }

    [JsonObject]
    public class VersionNum
    {
        public VersionNum()
        {
        }
        public long Version
        {
            get;
            set;
        }
    }
}
