/*
 * Sends requests to a watchdog through its named-pipe client and parses command-line arguments, in
 * matching formats, into typed start parameters. Each Notify method sends a request code with a
 * UTF-8 payload. The ignore-path list goes through the config table with a placeholder payload,
 * while home migration travels as Base64-encoded JSON. ConsumeStartParameters parses options with
 * Mono.Options, reads or decodes each value into a map, and wraps it in StartParameters, whose
 * typed getters throw when a parameter is absent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.NamedPipeClient;
using SyvoNor.Utils;
using Newtonsoft.Json;
using SolsaTec.Context;
using log4net;

using Mono.Options;
namespace SolsaTec.Helpers
{
    class StartParamsHelper
    {
        public static void NotifyIgnorePathChanged(IgnorePathList ignorePathList)
        {
            IgnorePathListParam param = new IgnorePathListParam(ignorePathList.Sandbox, ignorePathList.Paths);
            // The list is stored under ignore_path_param in the config table and the request
            // carries only a fixed placeholder string. The ignorepath option later reads this
            // property and deletes it.
            PropertyDAO.Save(RenleniaDb.Instance, "config", new Property("ignore_path_param", JsonUtils.SerializeObject(param)));
            WatchDogClient.Instance.SendRequestAndCheckResult(
                (int)WatchDogClient.ClientRequest.REINIT_IGNORE_PATH,
                StringUtils.StringToUTF8Bytes("dumy"));
        }

        public static void NotifyHomeMigration(NSSandbox sandbox, string newHomePath)
        {
            HomeMigrationParam param = new HomeMigrationParam(sandbox, newHomePath);
            byte[] bytes = StringUtils.StringToUTF8Bytes(JsonUtils.SerializeObject(param));
            // The JSON is Base64-encoded and that Base64 text is sent as UTF-8 bytes. The migrate
            // option reverses this with DecodeBase64ToString before deserializing.
            bytes = StringUtils.StringToUTF8Bytes(StringUtils.BytesToBase64String(bytes));
            WatchDogClient.Instance.SendRequestAndCheckResult(
                (int)WatchDogClient.ClientRequest.MIGRATE_HOME,
                bytes);
        }

        public static void NotifyRestart()
        {
            // A restart request carries no payload.
            WatchDogClient.Instance.SendRequestAndCheckResult(
                (int)WatchDogClient.ClientRequest.RESTART,
                null);
        }

        public static void NotifySwitchAccount(string encodedName)
        {
            WatchDogClient.Instance.SendRequestAndCheckResult(
                (int)WatchDogClient.ClientRequest.SWITCH_ACCOUNT,
                StringUtils.StringToUTF8Bytes(encodedName));
        }

        /// <summary>
        /// JSON form of an ignore-path list: paths are stored as strings from ToRenleniaPath, and
        /// ToIgnorePath rebuilds them against the stored sandbox. The empty constructor serves
        /// deserialization.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class IgnorePathListParam
        {
            [JsonProperty]
            private NSSandbox sandbox;
            [JsonProperty]
            private List<string> paths;

            public IgnorePathListParam()
            {
            }

            public IgnorePathListParam(NSSandbox sandbox,
                ReadOnlyCollection<RenleniaPath> paths)
            {
                this.sandbox = sandbox;
                this.paths = new List<string>(paths.Count);
                foreach (RenleniaPath path in paths)
                {
                    this.paths.Add(path.ToRenleniaPath());
                }
            }

            public NSSandbox Sandbox
            {
                get { return sandbox; }
                set { sandbox = value; }
            }

            public List<string> Paths
            {
                get { return paths; }
                set { paths = value; }
            }

            /// <summary>
            /// Requires paths to be set. Each string is turned back into a path within the same
            /// sandbox, in the original order.
            /// </summary>
            public IgnorePathList ToIgnorePath()
            {
                List<RenleniaPath> mPaths = new List<RenleniaPath>(paths.Count);
                foreach (string path in paths)
                {
                    mPaths.Add(RenleniaPath.FromRenleniaPath(sandbox, path));
                }
                return new IgnorePathList(sandbox, mPaths);
            }
        }

        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class HomeMigrationParam
        {
            [JsonProperty]
            private NSSandbox sandbox;
            [JsonProperty]
            private string newRootDir;

            public HomeMigrationParam(NSSandbox sandbox, string newRootDir)
            {
                this.sandbox = sandbox;
                this.newRootDir = newRootDir;
            }

            public NSSandbox Sandbox
            {
                get { return sandbox; }
                set { sandbox = value; }
            }

            public string NewRootDir
            {
                get { return newRootDir; }
                set { newRootDir = value; }
            }
        }

        /// <summary>
        /// Keys of the parsed-parameter map held by StartParameters.
        /// </summary>
        public enum ParamName
        {
            VERSION,
            MIGRATE_HOME,
            IGNORE_PATH,
            RESTART,
            SWITCH_ACCOUNT,
            AUTOSTART,
            CUSTOM_URL,
            UPLOAD_FILES
        }

        public static StartParameters ConsumeStartParameters(String[] args)
        {
            // The capacity of 3 is only an initial size. Every handler uses Add, so giving the
            // same option twice throws ArgumentException.
            Dictionary<ParamName, object> paramMap = new Dictionary<ParamName, object>(3);

            OptionSet os = new OptionSet();
            os.Add("ignorepath=", v =>
            {
                // The option's own value is ignored and the list comes from the config property
                // written by NotifyIgnorePathChanged. The property is deleted after reading, so it
                // is used once. If the property is missing, no IGNORE_PATH entry is added.
                var p = PropertyDAO.Get(RenleniaDb.Instance, "config", "ignore_path_param");
                if (p != null)
                {
                    paramMap.Add(ParamName.IGNORE_PATH, JsonUtils.DeserializeObject<IgnorePathListParam>(p.Value));
                    PropertyDAO.Delete(RenleniaDb.Instance, "config", "ignore_path_param");
                }
            });
            os.Add("restart=", v =>
            {
                // A non-numeric value, such as restart=abc, makes Int32.Parse throw
                // FormatException.
                paramMap.Add(ParamName.RESTART, Int32.Parse(v));
            });
            os.Add("migrate=", v =>
            {
                string json = StringUtils.DecodeBase64ToString(v);
                paramMap.Add(ParamName.MIGRATE_HOME, JsonUtils.DeserializeObject<HomeMigrationParam>(json));
            });
            os.Add("switch-account=", v =>
            {
                paramMap.Add(ParamName.SWITCH_ACCOUNT, v);
            });
            // A flag without '=', so it takes no value. Its presence is recorded as a null entry
            // that only HasParam can detect.
            os.Add("autostart", v =>
            {
                paramMap.Add(ParamName.AUTOSTART, null);
            });

            os.Add("renlenia-url=", v =>
            {
                paramMap.Add(ParamName.CUSTOM_URL, v);
            });
            os.Add("upload-files=", v =>
            {
                paramMap.Add(ParamName.UPLOAD_FILES, v);
            });
            // Handlers run as matching options are found. Unrecognized arguments come back from
            // Parse and are dropped here.
            os.Parse(args);
            return new StartParameters(paramMap);
        }

        public class StartParameters
        {
            private readonly Dictionary<ParamName, object> paramMap;

            public StartParameters(Dictionary<ParamName, object> paramMap)
            {
                this.paramMap = paramMap;
            }

            public bool HasParam(ParamName name)
            {
                return paramMap.ContainsKey(name);
            }

            /// <summary>
            /// Returns null both when the parameter is absent and for the null AUTOSTART entry.
            /// </summary>
            private object Get(ParamName name)
            {
                object value = null;
                if (paramMap.TryGetValue(name, out value))
                {
                    return value;
                }
                return null;
            }

            /// <summary>
            /// The indexer throws KeyNotFoundException when the parameter was not given, so callers
            /// check HasParam before using the typed properties below.
            /// </summary>
            private object GetOrThrow(ParamName name)
            {
                return paramMap[name];
            }

            public int Restart
            {
                // Unboxes the int parsed from restart=.
                get { return (int)GetOrThrow(ParamName.RESTART); }
            }

            public IgnorePathListParam IgnorePathParam
            {
                get { return (IgnorePathListParam)GetOrThrow(ParamName.IGNORE_PATH); }
            }

            public HomeMigrationParam HomeMigrationParam
            {
                get { return (HomeMigrationParam)GetOrThrow(ParamName.MIGRATE_HOME); }
            }

            public string SwitchAccountParam
            {
                get { return (string)GetOrThrow(ParamName.SWITCH_ACCOUNT); }
            }

            public string CustomUrl
            {
                get { return (string)GetOrThrow(ParamName.CUSTOM_URL); }
            }

            public string UploadFiles
            {
                get { return (string)GetOrThrow(ParamName.UPLOAD_FILES); }
            }
        }
    }
}
