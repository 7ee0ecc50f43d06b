using System;
using Downstream;
using log4net;
using Newtonsoft.Json;
using Renlenia.Common;
using SolsaTec.Commands;
using SyvoNor.Utils;
using File = Pri.LongPath.File;

namespace SolsaTec.Common
{
    /// <summary>
    /// A sync shortcut: a local stand-in for a server object that is not downloaded. It is the
    /// file <c>path + suffix</c> whose alternate data stream holds this object as JSON (written by
    /// <see cref="ObjectMaterializer"/>); opening it downloads the object (<see cref="ToCommand"/>).
    /// Folders get a guide file named <see cref="NS_SYNC_SHORTCUT_GUIDE_FILE_NAME"/>.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EvroTorShortcut
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EvroTorShortcut));

        public const string NS_SYNC_SHORTCUT_GUIDE_FILE_NAME = "SyncShortcutGuide";

        /// <summary>The suffix ObjectMaterializer appends to the object's path.</summary>
        private static string Suffix => StringPool.GetString(2780);

        /// <summary>The alternate data stream ObjectMaterializer writes the JSON into.</summary>
        private static string AdsName => StringPool.GetString(3104);

        public EvroTorShortcut()
        {
        }

        public EvroTorShortcut(DownstreamObjectCommand command)
        {
            var sandbox = command.RenleniaPath.Sandbox;
            SandboxIdValue = sandbox.ID;
            SandboxMagic = sandbox.Identifier.Magic;
            NsPath = command.RenleniaPath.ToRenleniaPath();
            IsDir = command.ObjectType == ObjectType.DIRECTORY;
            Version = command.Version;
            Size = command.Size;
            Hash = command.SHA256HashBase64;
            MTimeInSeconds = command.MTimeInSeconds;
        }

        [JsonProperty("sndId")] public long SandboxIdValue { get; set; }
        [JsonProperty("sndMagic")] public long SandboxMagic { get; set; }
        [JsonProperty("path")] public string NsPath { get; set; }
        [JsonProperty("dir")] public bool IsDir { get; set; }
        [JsonProperty("version")] public long Version { get; set; }
        [JsonProperty("size")] public long Size { get; set; }
        [JsonProperty("hash")] public string Hash { get; set; }
        [JsonProperty("mtime")] public long MTimeInSeconds { get; set; }

        public SandboxIdentifier SandboxId => new SandboxIdentifier(SandboxIdValue, SandboxMagic);

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>True when the shortcut already describes this command's object version.</summary>
        public bool IsSame(DownstreamObjectCommand command)
        {
            var other = new EvroTorShortcut(command);
            return other.SandboxIdValue == SandboxIdValue && other.NsPath == NsPath && other.IsDir == IsDir
                   && other.Version == Version && other.Size == Size && other.Hash == Hash;
        }

        /// <summary>The download command for the shortcut's object in <paramref name="sandbox"/>.</summary>
        public DownstreamObjectCommand ToCommand(NSSandbox sandbox)
        {
            var path = RenleniaPath.FromRenleniaPath(sandbox, NsPath);
            return new DownstreamObjectCommand.Builder(path, IsDir ? ObjectType.DIRECTORY : ObjectType.FILE, Version, false,
                    null, new AuxInfoBean(0L))
                .Size(Size)
                .SHA256HashBase64(Hash)
                .MtimeInSeconds(MTimeInSeconds)
                .Build();
        }

        public static bool IsShortcut(string absolutePath)
        {
            return absolutePath != null && absolutePath.EndsWith(Suffix, StringComparison.OrdinalIgnoreCase)
                   && File.Exists(absolutePath);
        }

        public static bool IsShortcut(RenleniaPath path)
        {
            return IsShortcut(path.ToAbsolutePath());
        }

        public static bool IsSyncShortcutGuideFile(string absolutePath)
        {
            var name = Pri.LongPath.Path.GetFileNameWithoutExtension(absolutePath);
            return string.Equals(name, NS_SYNC_SHORTCUT_GUIDE_FILE_NAME, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSyncShortuctGuideFile(string absolutePath)
        {
            return IsSyncShortcutGuideFile(absolutePath);
        }

        /// <summary>Reads the shortcut's JSON; null when the file or its stream is missing or unreadable.</summary>
        public static EvroTorShortcut Read(string absolutePath)
        {
            try
            {
                var (found, json) = NTFSUtils.ReadAdsString(absolutePath, AdsName);
                return !found || string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<EvroTorShortcut>(json);
            }
            catch (Exception e)
            {
                Logger.Info("Not a readable sync shortcut: " + absolutePath, e);
                return null;
            }
        }

        /// <summary>Creates the shortcut for a downstream object that is not downloaded.</summary>
        public static void TryCreate(DownstreamObjectCommand command)
        {
            ObjectMaterializer.Materialize(command);
        }

        public static string RemoveSuffix(string absolutePath)
        {
            return absolutePath.EndsWith(Suffix, StringComparison.OrdinalIgnoreCase)
                ? absolutePath.Substring(0, absolutePath.Length - Suffix.Length)
                : absolutePath;
        }

        public static void Remove(string absolutePath, bool console)
        {
            try
            {
                if (File.Exists(absolutePath))
                {
                    File.Delete(absolutePath);
                }
            }
            catch (Exception e)
            {
                if (console) Logger.Warn("Cannot remove sync shortcut " + absolutePath, e);
            }
        }

        /// <summary>Removes the shortcut that stands for the object at <paramref name="absolutePath"/>.</summary>
        public static void AppendSuffixAndRemove(string absolutePath, bool console)
        {
            Remove(absolutePath + Suffix, console);
        }

        public static void AppendSuffixAndRemove(RenleniaPath path, bool console)
        {
            AppendSuffixAndRemove(path.ToAbsolutePath(), console);
        }
    }
}
