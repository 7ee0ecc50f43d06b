/*
 * Global settings kept as one lazily loaded instance backed by NsConfig.json in the config
 * directory. The first Instance access runs ReadFromFile once. It falls back to defaults on a
 * missing, empty, unreadable or malformed file and upgrades version 1 files in memory. Every
 * property getter and setter locks syncRoot. Each setter rewrites the whole file with SaveToFile
 * while still holding the lock, so writes from different threads do not interleave.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Renlenia.Common;
using SolsaTec.Connection;
using SyvoNor.Utils;

namespace SolsaTec.Common
{
    /// <summary>
    /// 全局参数设置
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class NsConfig
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NsConfig));

        private const string ConfigFileName = "NsConfig.json";

        [JsonProperty("version")]
        private int version;

        [JsonProperty("experimental")]
        private bool isExperimental;

        [JsonProperty("language")]
        private int languageId;

        [JsonProperty("proxy")]
        private ProxyInfo proxyInfo;

        [JsonProperty("theme")]
        private int themeId;

        [JsonProperty("sqliteUnicodeNoCaseCollation")]
        private bool sqliteUnicodeNoCaseCollation;

        [JsonProperty("forceDisableLibCurl")] private bool forceDisableLibCurl;

        /// <summary>
        /// Not serialized; guards the fields and the save that follows each change.
        /// </summary>
        private readonly object syncRoot = new object();

        private NsConfig()
        {
            // A fresh instance starts at version 2, the format whose proxy data carries NeedAuth.
            this.version = 2;
        }

        private static string ConfigFilePath =>
            Pri.LongPath.Path.Combine(DirectoryUtils.CONFIG_FILE_DIR, ConfigFileName);

        public static NsConfig Instance => instance.Value;

        /// <summary>
        /// Lazy defers ReadFromFile until first access, so atomic, declared below, is already
        /// initialized. With default Lazy settings the read runs only once across threads.
        /// </summary>
        private static readonly Lazy<NsConfig> instance = new Lazy<NsConfig>(ReadFromFile);

        private static readonly Atomic atomic = new Atomic();

        /// <summary>
        /// 配置文件版本号
        /// V2 起 Proxy.NeedAuth 属性表明是否需要 HTTP 代理验证（Basic Auth）
        /// </summary>
        public int Version
        {
            get { lock (this.syncRoot) return this.version; }
            set { lock (this.syncRoot) { this.version = value; SaveToFile(); } }
        }

        /// <summary>
        /// 是否开启了实验性功能
        /// </summary>
        public bool IsExperimental
        {
            get { lock (this.syncRoot) return this.isExperimental; }
            set
            {
                lock (this.syncRoot)
                {
                    this.isExperimental = value;
                    SaveToFile();
                }
            }
        }

        /// <summary>
        /// 系统语种ID
        /// </summary>
        public int LanguageId
        {
            get { lock (this.syncRoot) return this.languageId; }
            set { lock (this.syncRoot) { this.languageId = value; SaveToFile(); } }
        }

        /// <summary>
        /// 代理设置
        /// </summary>
        public ProxyInfo Proxy
        {
            // Creates an empty ProxyInfo on first read when none was loaded, without saving it.
            get { lock (this.syncRoot) return this.proxyInfo ?? (this.proxyInfo = new ProxyInfo()); }
            set { lock (this.syncRoot) { this.proxyInfo = value; SaveToFile(); } }
        }

        /// <summary>
        /// 主题id
        /// </summary>
        public int ThemeId
        {
            get { lock (this.syncRoot) return this.themeId; }
            set { lock (this.syncRoot) { this.themeId = value; SaveToFile(); } }
        }

        /// <summary>
        /// 是否自定义 sqlite 实现的 icu no-case unicode 比较器
        /// </summary>
        public bool SqliteUnicodeNoCaseCollation
        {
            get { lock (this.syncRoot) return this.sqliteUnicodeNoCaseCollation; }
            set { lock (this.syncRoot) { this.sqliteUnicodeNoCaseCollation = value; SaveToFile(); } }
        }

        public bool ForceDisableLibCurl
        {
            get { lock (this.syncRoot) return this.forceDisableLibCurl; }
            set { lock (this.syncRoot) { this.forceDisableLibCurl = value; SaveToFile(); } }
        }

        private static NsConfig ReadFromFile()
        {
            try
            {
                if (Pri.LongPath.File.Exists(ConfigFilePath))
                {
                    NsConfig config = new NsConfig();
                    // If the file reads as empty, config stays the fresh default; JSON text "null"
                    // deserializes to null, which the fallback below handles.
                    atomic.Read(ConfigFilePath, stream =>
                    {
                        using (var reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            var str = reader.ReadToEnd();
                            if (!string.IsNullOrEmpty(str))
                            {
                                config = JsonUtils.DeserializeObject<NsConfig>(str);
                            }
                        }
                    });

                    // Version 1 files lack NeedAuth, so it is inferred from a non-empty proxy user
                    // name. The field is assigned directly and nothing is saved here, so the
                    // upgraded values reach the file only when a later save happens.
                    if (config?.version == 1)
                    {
                        config.Proxy.NeedAuth = !string.IsNullOrEmpty(config.Proxy.UserName);
                        config.version = 2;
                    }

                    return config ?? new NsConfig();
                }
            }
            catch (Exception e)
            {
                Log.Warn("Error reading configuration file", e);
            }

            // Reached when the file is missing or reading threw.
            return new NsConfig();
        }

        /// <summary>
        /// Only the setters call this, with syncRoot held, so the serialized snapshot is
        /// consistent. The JSON is built before the write begins.
        /// </summary>
        private void SaveToFile()
        {
            var json = JsonUtils.SerializeObject(this);
            atomic.Write(ConfigFilePath, (stream) =>
            {
                var bytes = StringUtils.StringToUTF8Bytes(json);
                stream.Write(bytes, 0, bytes.Length);
            }, true);
        }
    }
}
