using System.Collections.Generic;
using Mono.Options;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.NamedPipeClient;
using SyvoNor.Utils;

namespace App.Resources
{
    /// <summary>
    /// The client's side of the watchdog: sends it the requests whose effect shows at the next
    /// start (restart, sync-folder move, account switch) and reads the options the watchdog, the
    /// shell extension and the URL handler start the client with.
    /// </summary>
    internal static class WatchDogNotifier
    {
        public static void RestartWatchDog()
        {
            WatchDogClient.Instance.NotifyRestart();
        }

        public static void SwitchAccount(string accountName)
        {
            WatchDogClient.Instance.NotifySwitchAccount(accountName);
        }

        /// <summary>
        /// The JSON is Base64-encoded so it travels as the value of the migrate= option, which
        /// ParseArguments decodes.
        /// </summary>
        public static void MigrateSandboxPath(NSSandbox sandbox, string newRootDir)
        {
            string json = JsonUtils.SerializeObject(new SandboxPathMigrationParam(sandbox, newRootDir));
            byte[] bytes = StringUtils.StringToUTF8Bytes(StringUtils.BytesToBase64String(StringUtils.StringToUTF8Bytes(json)));
            WatchDogClient.Instance.NotifyHomeMigration(bytes);
        }

        /// <summary>
        /// Options not given leave no key. Giving the same option twice makes Dictionary.Add throw;
        /// a restart value that is not a number throws FormatException.
        /// </summary>
        public static ParsedArguments ParseArguments(string[] args)
        {
            var values = new Dictionary<ArgumentKey, object>(3);
            new OptionSet()
                .Add("restart=", v => values.Add(ArgumentKey.NumericId, int.Parse(v)))
                .Add("migrate=", v => values.Add(ArgumentKey.Sandbox2,
                    JsonUtils.DeserializeObject<SandboxPathMigrationParam>(StringUtils.DecodeBase64ToString(v))))
                .Add("switch-account=", v => values.Add(ArgumentKey.Path, v))
                .Add("renlenia-url=", v => values.Add(ArgumentKey.Label, v))
                .Add("startup", v => values.Add(ArgumentKey.Flag, null))
                .Add("autostart", v => values.Add(ArgumentKey.Marker, null))
                .Parse(args);
            return new ParsedArguments(values);
        }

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
                get { return sandbox; }
            }

            public string NewRootDir
            {
                get { return newRootDir; }
            }
        }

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

        public class ParsedArguments
        {
            private readonly Dictionary<ArgumentKey, object> values;

            public ParsedArguments(Dictionary<ArgumentKey, object> values)
            {
                this.values = values;
            }

            public bool HasArgument(ArgumentKey key)
            {
                return values.ContainsKey(key);
            }

            /// <summary>
            /// The getters index the dictionary directly: check HasArgument first.
            /// </summary>
            public int NumericId
            {
                get { return (int)values[ArgumentKey.NumericId]; }
            }

            public string Label
            {
                get { return (string)values[ArgumentKey.Label]; }
            }

            public SandboxPathMigrationParam Sandbox3
            {
                get { return (SandboxPathMigrationParam)values[ArgumentKey.Sandbox2]; }
            }

            public UserRootMigrateParam UserRoot
            {
                get { return (UserRootMigrateParam)values[ArgumentKey.UserRoot]; }
            }
        }

        /// <summary>
        /// Path: account to switch to; Label: a client URL; NumericId: restart count; Sandbox2: a
        /// sync-folder move; Flag: started by the shell extension; Marker: started with Windows.
        /// Alias, Tag and UserRoot have no option the code names, so nothing sets them.
        /// </summary>
        public enum ArgumentKey
        {
            Path,
            Label,
            Alias,
            Tag,
            NumericId,
            Flag,
            Marker,
            Sandbox2,
            UserRoot
        }
    }
}
