using System.Collections.Generic;
using Mono.Options;
using SolsaTec.Common;
using Downstream;
using SyvoNor.Utils;

namespace App.Resources
{
    /// <summary>
    /// The client's side of the watchdog under the names the 016 GUI calls: the requests whose
    /// effect shows at the next start (restart, sync-folder move, account switch) are sent by 017's
    /// WatchDogCommands; ParseArguments reads the options the watchdog, the shell extension and the
    /// URL handler start the client with (WatchDogCommands' own option names are hidden strings).
    /// </summary>
    internal static class WatchDogNotifier
    {
        public static void RestartWatchDog()
        {
            WatchDogCommands.SendRestart();
        }

        public static void SwitchAccount(string accountName)
        {
            WatchDogCommands.SendSwitchAccount(accountName);
        }

        public static void MigrateSandboxPath(NSSandbox sandbox, string newRootDir)
        {
            WatchDogCommands.SendSandboxMigration(sandbox, newRootDir);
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

        /// <summary>
        /// WatchDogCommands' class under the name the GUI reads it by: MigrateSandboxPath sends that
        /// JSON (Base64 as the migrate= value), ParseArguments reads it back into this one.
        /// </summary>
        public class SandboxPathMigrationParam : WatchDogCommands.SandboxPathMigrationParam
        {
            public SandboxPathMigrationParam(NSSandbox sandbox, string newRootDir) : base(sandbox, newRootDir)
            {
            }
        }

        public class UserRootMigrateParam : WatchDogCommands.UserRootMigrateParam
        {
            public UserRootMigrateParam(string oldPath, string newPath) : base(oldPath, newPath)
            {
            }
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
