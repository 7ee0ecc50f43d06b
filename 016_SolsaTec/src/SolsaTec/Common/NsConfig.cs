/*
 * Holds application settings (experimental flag, language id and proxy) in one shared instance,
 * which is loaded from NsConfig.json in the configuration directory the first time Instance is
 * read. Each setter changes its field and rewrites the whole file through the Atomic helper while
 * holding syncRoot, so concurrent setters save one after another. Loading never throws: a missing,
 * empty, unreadable or unparsable file yields defaults with version 1.
 */
using log4net;
using Newtonsoft.Json;
using SyvoNor.Utils;
using Pri.LongPath;
using System;


namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class NsConfig
    {
        private const string ConfigFileName = "NsConfig.json";

        [JsonProperty("version")]
        private int version;

        [JsonProperty("experimental")]
        private bool isExperimental;

        [JsonProperty("language")]
        private int languageId;

        [JsonProperty("proxy")]
        private ProxyInfo proxyInfo;

        private NsConfig()
        {
            this.version = 1;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(NsConfig));

        /// <summary>
        /// Lazy&lt;T&gt; with no mode argument runs ReadFromFile once, even when several threads
        /// read Instance first at the same time.
        /// </summary>
        private static readonly Lazy<NsConfig> instance = new Lazy<NsConfig>(() => ReadFromFile());

        private static readonly Atomic atomic = new Atomic();

        private static string ConfigFilePath
        {
            get
            {
                return Path.Combine(DirectoryUtils.CONFIG_FILE_DIR, ConfigFileName);
            }
        }

        public static NsConfig Instance
        {
            get
            {
                return NsConfig.instance.Value;
            }
        }

        private readonly object syncRoot = new object();

        public int Version
        {
            get
            {
                lock (syncRoot)
                {
                    return this.version;
                }
            }
        }

        public bool IsExperimental
        {
            get
            {
                lock (syncRoot)
                {
                    return this.isExperimental;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    this.isExperimental = value;
                    this.SaveToFile();
                }
            }
        }

        public int LanguageId
        {
            get
            {
                lock (syncRoot)
                {
                    return this.languageId;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    this.languageId = value;
                    this.SaveToFile();
                }
            }
        }

        public ProxyInfo Proxy
        {
            get
            {
                lock (syncRoot)
                {
                    // A null proxy yields a fresh ProxyInfo that is not stored, so changes made to
                    // it are lost unless it is passed back through the setter.
                    return this.proxyInfo ?? new ProxyInfo();
                }
            }
            set
            {
                lock (syncRoot)
                {
                    this.proxyInfo = value;
                    this.SaveToFile();
                }
            }
        }

        private static NsConfig ReadFromFile()
        {
            try
            {
                // A missing file returns defaults without creating the file; the file first
                // appears on the first setter call.
                if (File.Exists(ConfigFilePath))
                {
                    NsConfig config = new NsConfig();
                    atomic.Read(ConfigFilePath, (stream) =>
                        {
                            using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                            {
                                string content = sr.ReadToEnd();
                                // Empty content keeps the default instance created above and skips
                                // deserialization.
                                if (!string.IsNullOrEmpty(content))
                                {
                                    config = JsonUtils.DeserializeObject<NsConfig>(content);
                                }
                            }
                        }
                    );
                    // Covers deserialization returning null.
                    return config ?? new NsConfig();
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Load config file error.", ex);
            }
            return new NsConfig();
        }
        /// <summary>
        /// Called only from the setters, inside their lock. It catches nothing, so a failed write
        /// reaches the setter's caller after the field has already changed.
        /// </summary>
        private void SaveToFile()
        {
            var json = JsonUtils.SerializeObject(this);
            atomic.Write(ConfigFilePath, (stream) =>
                {
                    var buffer = StringUtils.StringToUTF8Bytes(json);
                    stream.Write(buffer, 0, buffer.Length);
                }
            );
        }
    }
}
