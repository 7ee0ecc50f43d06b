/*
 * Keeps a per-user record of which one-time activity reports have already been sent, stored as
 * JSON in the config directory so it survives restarts. The single instance is loaded lazily from
 * that file on first use. Reads and updates share one lock, and every update rewrites the whole
 * file through the Atomic helper. Failures to load or save are only logged, which leaves an empty
 * or unsaved history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using Newtonsoft.Json;
using SyvoNor.Utils;
using Pri.LongPath;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;

namespace SolsaTec.Common
{
    /// <summary>
    /// A cross-process & cross-version users activity reporter
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SignInUsersHistory
    {
        /// <summary>
        /// History file name
        /// </summary>
        private const string ConfigFilename = "users_activity.json";

        /// <summary>
        /// Per-user flags recording which one-time reports have already gone out; because
        /// serialization is OptIn, only members marked JsonProperty are written.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        internal class UserActivity
        {
            /// <summary>
            /// Set by SaveRedEnvelopeDataSent and read by HasSentRedEnvelopeData; if the key is
            /// missing from the JSON it stays false.
            /// </summary>
            [JsonProperty("hasSentRedEnvelopeData")]
            public bool HasSentRedEnvelopeData { get; set; }

            // The activity events the newer client reports once per user.
            [JsonProperty("hasSentUploadFileEvent")]
            public bool HasSentUploadFileEvent { get; set; }

            [JsonProperty("hasSentShareLinkEvent")]
            public bool HasSentShareLinkEvent { get; set; }

            [JsonProperty("hasSentCreatePrivateFolderEvent")]
            public bool HasSentCreatePrivateFolderEvent { get; set; }

            [JsonProperty("hasSentCreateSharedFolderEvent")]
            public bool HasSentCreateSharedFolderEvent { get; set; }
        }
        
        /// <summary>
        /// Guards UserSignInInfos and the save that follows each update; the lock belongs to the
        /// instance, and callers only reach one instance, through Instance.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Private so that callers go through Instance; it starts with an empty map, which is what
        /// remains when the file is absent or unreadable.
        /// </summary>
        private SignInUsersHistory()
        {
            UserSignInInfos = new Dictionary<string, UserActivity>();
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(SignInUsersHistory));

        private static readonly string ConfigFilePath = Path.Combine(DirectoryUtils.CONFIG_FILE_DIR, ConfigFilename);
        
        /// <summary>
        /// Singleton
        /// </summary>
        public static SignInUsersHistory Instance => LazyInstance.Value;

        /// <summary>
        /// Lazy defers the file read until Instance is first used and runs ReadFromFile only once,
        /// even when several threads make the first access at the same time.
        /// </summary>
        private static readonly Lazy<SignInUsersHistory> LazyInstance =
            new Lazy<SignInUsersHistory>(ReadFromFile);

        private static readonly Atomic Atomic = new Atomic();

        /// <summary>
        /// Maps each username to its activity flags, serialized under the "users" key.
        /// </summary>
        [JsonProperty("users")]
        private Dictionary<string, UserActivity> UserSignInInfos { get; set; }

        private static SignInUsersHistory ReadFromFile()
        {
            var history = new SignInUsersHistory();
            try
            {
                if (File.Exists(ConfigFilePath))
                {
                    // Atomic.Read passes the file's stream to the callback; an empty file leaves
                    // the fresh empty history in place.
                    Atomic.Read(ConfigFilePath, stream =>
                    {
                        using (var sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            var json = sr.ReadToEnd();
                            if (!string.IsNullOrEmpty(json))
                            {
                                history = JsonUtils.DeserializeObject<SignInUsersHistory>(json);
                            }
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to deserialize UsersActivity", e);
            }
            // Deserialization can yield null, for example from the JSON literal null, so a fresh
            // empty history takes its place.
            return history ?? new SignInUsersHistory();
        }

        private void SaveToFile()
        {
            try
            {
                // Serializes only the "users" map, so each save rewrites the full history rather
                // than appending to it.
                var json = JsonConvert.SerializeObject(this);
                Atomic.Write(ConfigFilePath, stream =>
                {
                    var bytes = StringUtils.StringToUTF8Bytes(json);
                    stream.Write(bytes, 0, bytes.Length);
                });
            }
            catch (Exception e)
            {
                Log.Warn("Failed to save activity history to config file", e);
            }
        }

        public bool HasSentRedEnvelopeData(string username)
        {
            lock (_syncRoot)
            {
                // An unknown user, or an entry stored as null, counts as not sent.
                return UserSignInInfos.TryGetValue(username, out var activity) && (activity?.HasSentRedEnvelopeData ?? false);
            }
        }

        public void SaveRedEnvelopeDataSent(string username)
        {
            SetUserActivityInfo(username, info => info.HasSentRedEnvelopeData = true);
        }

        /// <summary>
        /// The user's flags; a user without an entry has none set.
        /// </summary>
        internal UserActivity GetUserActivityInfo(string username)
        {
            lock (_syncRoot)
            {
                // For a known user this returns the stored object itself, so changing it neither
                // takes the lock nor saves; changes that must persist go through
                // SetUserActivityInfo.
                return UserSignInInfos.TryGetValue(username, out var activity) && activity != null ? activity : new UserActivity();
            }
        }

        /// <summary>
        /// Creates the entry on first use, applies the setter, then saves, all under the lock, so
        /// saves made from this process never overlap.
        /// </summary>
        internal void SetUserActivityInfo(string username, Action<UserActivity> setter)
        {
            lock (_syncRoot)
            {
                if (!UserSignInInfos.ContainsKey(username))
                {
                    UserSignInInfos[username] = new UserActivity();
                }
                // A null setter still creates the entry and writes the file.
                setter?.Invoke(UserSignInInfos[username]);
                this.SaveToFile();
            }
        }
    }
}
