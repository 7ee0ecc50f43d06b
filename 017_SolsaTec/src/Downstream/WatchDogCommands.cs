using Mono.Options;
using System.Collections.Generic;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.NamedPipeClient;
using SyvoNor.Utils;
using static SyvoNor.Utils.StringUtils;

namespace Downstream
{
    internal class WatchDogCommands
    {
        public static void SendSandboxMigration(NSSandbox sandbox, string newRootDir)
        {
            var byteArray = StringToUTF8Bytes(
                JsonUtils.SerializeObject(new SandboxPathMigrationParam(sandbox, newRootDir)));
            // The JSON is UTF-8 encoded, then Base64 encoded, then the Base64 text is UTF-8
            // encoded again. ParseArguments reverses this with DecodeBase64ToString, so both sides
            // must keep the same layering. The Base64 step leaves only ASCII characters, which can
            // travel as a single startup argument.
            byteArray = StringToUTF8Bytes(BytesToBase64String(byteArray));
            WatchDogClient.Instance.NotifyHomeMigration(byteArray);
        }

        public static void SendUserRootMigration(string oldPath, string newPath)
        {
            var byteArray = StringToUTF8Bytes(
                JsonUtils.SerializeObject(new UserRootMigrateParam(oldPath, newPath)));
            // Same encoding as SendSandboxMigration. The receiving side decodes this payload into
            // UserRootMigrateParam, so the wire format must stay in step with that class.
            byteArray = StringToUTF8Bytes(BytesToBase64String(byteArray));
            WatchDogClient.Instance.NotifyCacheDirChanged(byteArray);
        }

        public static void SendRestart()
        {
            WatchDogClient.Instance.NotifyRestart();
        }

        public static void SendSwitchAccount(string accountName)
        {
            WatchDogClient.Instance.NotifySwitchAccount(accountName);
        }

        public static void SendStartWelcomeWizard()
        {
            WatchDogClient.Instance.NotifyStartWelcomeWizard();
        }

        public static void SendDeleteAccount(string accountName)
        {
            WatchDogClient.Instance.NotifyDeleteAccount(accountName);
        }

        public static void SendDeleteAccountAndWipeData(string accountName)
        {
            WatchDogClient.Instance.NotifyDeleteAccountAndWipeData(accountName);
        }

        public static void SendEnableFileOnDemand(string accountName)
        {
            WatchDogClient.Instance.NotifyEnableFileOnDemandForUser(accountName);
        }

        /// <summary>
        /// Options that are not given leave no key in the result. MigrationArguments getters index
        /// the dictionary directly, so check HasArgument before reading any of them.
        /// </summary>
        public static MigrationArguments ParseArguments(string[] args)
        {
            var values = new Dictionary<ArgumentKey, object>(3);

            // Each option is registered with a handler that calls Dictionary.Add, so passing the
            // same option twice throws ArgumentException instead of keeping the last value. The
            // capacity of 3 is only an initial size; the dictionary grows when more options are
            // present.
            new OptionSet()
                    .Add(StringPool.GetString(96548), value =>
                        values.Add(ArgumentKey.ProcessId, int.Parse(value)))
                    .Add(StringPool.GetString(96565), value =>
                    {
                        // Malformed Base64 or JSON throws here, inside the option handler, and
                        // aborts Parse.
                        var data = DecodeBase64ToString(value);
                        values.Add(ArgumentKey.SandboxMigration, JsonUtils
                            .DeserializeObject<SandboxPathMigrationParam>(data));
                    })
                    .Add(StringPool.GetString(96582), value =>
                    {
                        var data = DecodeBase64ToString(value);
                        values.Add(ArgumentKey.UserRootMigration, JsonUtils
                            .DeserializeObject<UserRootMigrateParam>(data));
                    })
                    .Add(StringPool.GetString(96611), value =>
                        values.Add(ArgumentKey.AccountName, value))
                    .Add(StringPool.GetString(96642), value =>
                        values.Add(ArgumentKey.CacheDir, value))
                    .Add(StringPool.GetString(96673), value =>
                        values.Add(ArgumentKey.ConfigPath, value))
                    .Add(StringPool.GetString(96724), value =>
                        values.Add(ArgumentKey.Verbose, null))
                    .Add(StringPool.GetString(96765), value =>
                        values.Add(ArgumentKey.Quiet, null))
                    .Add(StringPool.GetString(96784), value =>
                        values.Add(ArgumentKey.AuthToken, value))
                    .Add(StringPool.GetString(96811), value =>
                        values.Add(ArgumentKey.DeviceId, value))
                    .Add(StringPool.GetString(96838), value =>
                        values.Add(ArgumentKey.SessionId, value))
                    .Add(StringPool.GetString(96871), value =>
                        values.Add(ArgumentKey.Headless, null))
                    .Add(StringPool.GetString(96898), value =>
                        values.Add(ArgumentKey.Language, value))
                    .Add(StringPool.GetString(96935), value =>
                        values.Add(ArgumentKey.ServerUrl, value))
                    .Add(StringPool.GetString(96958), value =>
                        values.Add(ArgumentKey.Force, null))
                    .Parse(args);

            return new MigrationArguments(values);
        }

        /// <summary>
        /// OptIn means only members marked JsonProperty are serialized. Here those are the private
        /// fields, so the public properties add no second copy to the JSON.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class SandboxPathMigrationParam
        {
            [JsonProperty]
            private NSSandbox sandbox;

            [JsonProperty]
            private string newRootDir;

            public SandboxPathMigrationParam(NSSandbox sandbox, string newRootDir)
            {
                this.sandbox = sandbox;
                this.newRootDir = newRootDir;
            }

            public NSSandbox Sandbox
            {
                get
                {
                    return this.sandbox;
                }

                set
                {
                    this.sandbox = value;
                }
            }

            public string NewRootDir
            {
                get
                {
                    return this.newRootDir;
                }

                set
                {
                    this.newRootDir = value;
                }
            }
        }

        /// <summary>
        /// The properties have no setters, so deserialization must fill them through the
        /// constructor. This requires the constructor parameter names to keep matching the property
        /// names, ignoring case.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class UserRootMigrateParam
        {
            public UserRootMigrateParam(string oldPath, string newPath)
            {
                this.OldPath = oldPath;
                this.NewPath = newPath;
            }

            [JsonProperty]
            public string OldPath { get; }

            [JsonProperty]
            public string NewPath { get; }
        }

        public class MigrationArguments
        {
            private readonly Dictionary<ArgumentKey, object> values;

            public MigrationArguments(Dictionary<ArgumentKey, object> values)
            {
                this.values = values;
            }

            public bool HasArgument(ArgumentKey key)
            {
                return this.values.ContainsKey(key);
            }

            /// <summary>
            /// Returns null both for a missing key and for a flag stored with a null value, so it
            /// cannot tell those two cases apart.
            /// </summary>
            private object TryGetArgument(ArgumentKey key)
            {
                if (this.values.TryGetValue(key, out var value))
                {
                    return value;
                }
                return null;
            }

            /// <summary>
            /// Throws KeyNotFoundException when the option was not parsed.
            /// </summary>
            private object GetArgument(ArgumentKey key)
            {
                return this.values[key];
            }

            public int ProcessId
            {
                // Unboxing requires the stored value to be an int; only the ProcessId handler
                // writes this key, and it always stores the result of int.Parse.
                get { return (int)this.GetArgument(ArgumentKey.ProcessId); }
            }

            public SandboxPathMigrationParam SandboxMigration
            {
                get { return (SandboxPathMigrationParam)this.GetArgument(ArgumentKey.SandboxMigration); }
            }

            public UserRootMigrateParam UserRootMigration
            {
                get { return (UserRootMigrateParam)this.GetArgument(ArgumentKey.UserRootMigration); }
            }

            public string AccountName
            {
                get { return (string)this.GetArgument(ArgumentKey.AccountName); }
            }

            public string CacheDir
            {
                get { return (string)this.GetArgument(ArgumentKey.CacheDir); }
            }

            public string ConfigPath
            {
                get { return (string)this.GetArgument(ArgumentKey.ConfigPath); }
            }

            public string AuthToken
            {
                get { return (string)this.GetArgument(ArgumentKey.AuthToken); }
            }

            public string DeviceId
            {
                get { return (string)this.GetArgument(ArgumentKey.DeviceId); }
            }

            public string SessionId
            {
                get { return (string)this.GetArgument(ArgumentKey.SessionId); }
            }

            public string Language
            {
                get { return (string)this.GetArgument(ArgumentKey.Language); }
            }

            public string ServerUrl
            {
                get { return (string)this.GetArgument(ArgumentKey.ServerUrl); }
            }
        }

        /// <summary>
        /// None is never stored by ParseArguments, and it is the default value of this enum.
        /// </summary>
        public enum ArgumentKey
        {
            None,
            SandboxMigration,
            ProcessId,
            AccountName,
            Quiet,
            AuthToken,
            DeviceId,
            SessionId,
            Headless,
            UserRootMigration,
            Verbose,
            CacheDir,
            ConfigPath,
            Language,
            ServerUrl,
            Force
        }
    }
}
