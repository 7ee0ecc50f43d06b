/*
 * Chooses the release a client on a given channel should move to. FindUpgrade finds the record
 * whose OperationSystem matches the channel, then decides per user between the experimental and
 * stable build. It returns a VersionInfo only when that build is newer than the current version,
 * and otherwise null.
 */
using log4net;
using App.Resources;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.GUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SolsaTec.Upgrade {
    public class UpgradeChecker {
        private const String CHANNEL_DELIMETER = "@renlenia.example";
        public const String SOLSATEC_CHANNEL = "windows";
        public const String RENLENIA_WPF_CLIENT_CHANNEL = "win-wpf-client";
        public const String OUTLOOK_ADDIN_CHANNEL = "OutlookAddIn";

        public class VersionInfo {
            public Version Version;
            public String Url;
            public VersionInfo(Version version, String url) {
                this.Version = version;
                this.Url = url;
            }
        }

        /// <summary>
        /// The checks run in order: the experimental config flag, then whether a session exists,
        /// then the endpoint suffix, then a hash bucket.
        /// </summary>
        private Boolean ShouldUpgrade2ExperimentalVersion(LatestVersionInfo versionInfo) {
            if (SolsaTec.Common.NsConfig.Instance.IsExperimental) {
                return true;
            }
            if (!SyncSession.IsInstanceCreated) {
                return false;
            }
            String userId = SyncSession.GetInstance().ApiEndpoint;
            if (userId.EndsWith("@renlenia.net")) {
                return true;
            }
            // Taking % 100 before Math.Abs keeps the value within -99..99, so Abs cannot overflow
            // on int.MinValue. For example, a percentage of 20 admits buckets 0 through 19.
            if (Math.Abs((GetHashCode(userId, versionInfo.ExperimentalVersion) % 100)) < versionInfo.ExperimentalPercentage) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Combines two hash codes; null counts as 0, so two nulls give 17*37*37 = 23273, bucket
        /// 73. Large values overflow and wrap under C#'s default unchecked arithmetic.
        /// </summary>
        private static int GetHashCode<T, U>(T t, U u) {
            int code = 17;
            code = code * 37 + (t != null ? t.GetHashCode() : 0);
            code = code * 37 + (u != null ? u.GetHashCode() : 0);
            return code;
        }

        internal VersionInfo FindUpgrade(Version CurrentVersion, List<LatestVersionInfo> LatestVersions, string channel) {
            foreach (LatestVersionInfo clientVersion in LatestVersions) {
                if (clientVersion.OperationSystem.Equals(channel, StringComparison.OrdinalIgnoreCase)) {
                    if (ShouldUpgrade2ExperimentalVersion(clientVersion)) {
                        if (CurrentVersion < clientVersion.ExperimentalVersion) {
                            return new VersionInfo(clientVersion.ExperimentalVersion, clientVersion.ExperimentalUrl);
                        }
                    } else {
                        if (CurrentVersion < clientVersion.StableVersion) {
                            return new VersionInfo(clientVersion.StableVersion, clientVersion.StableUrl);
                        }
                    }
                    // Only the first record matching the channel is considered; if it offers
                    // nothing newer, the result is null.
                    break;
                }
            }
            return null;
        }
    }
}
