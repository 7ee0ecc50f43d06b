/*
 * Defines Newtonsoft.Json-mapped containers for a user's account data: rates, storage, flags,
 * server endpoints and a list of sandboxes. Json.NET creates an instance through the parameterless
 * constructor and then fills each public field from the JSON key of the same name. SanityCheck can
 * then be called on the filled object to confirm that the required fields and the sandbox list are
 * present and well formed. ToString builds a one-line summary of part of the state. PathPermsBean
 * separately wraps a list of per-path capability entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SyvoNor.Utils;
using SolsaTec.Connection;
using SolsaTec.Common;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// OptOut serializes every public member unless it is marked ignored, so the JsonProperty
    /// attributes below mainly make the mapping explicit.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class UserInfoBean
    {
        [JsonProperty]
        public string nickName;

        [JsonProperty]
        public string userChannel;

        [JsonProperty]
        public bool isPaidUser;

        [JsonProperty]
        public bool isInTeam;

        [JsonProperty]
        public long accountExpireLeftTime;

        [JsonProperty]
        public long usedUpRate;

        [JsonProperty]
        public long freeUpRate;

        [JsonProperty]
        public long usedDownRate;

        [JsonProperty]
        public long freeDownRate;

        [JsonProperty]
        public long usedStorageSize;

        [JsonProperty]
        public long totalStorageSize;

        [JsonProperty]
        public bool onlineEdit;

        [JsonProperty]
        public string webdomain;

        [JsonProperty]
        public string cometSubServer;

        [JsonProperty]
        public bool cometUseHttps;

        [JsonProperty]
        public string language;

        [JsonProperty]
        public bool phoneVerified;

        [JsonProperty]
        public bool forcePasscode;

        [JsonProperty]
        public bool shareOutOfTeam;

        [JsonProperty]
        public bool freeTrialTeam;

        [JsonProperty]
        public bool remoteWipe;

        [JsonProperty]
        public List<EndPointBean> altEps;

        [JsonProperty]
        public List<SandboxInfo> sandboxes;

        [JsonProperty]
        public long rateResetLeftMills;

        [JsonProperty]
        public bool tfAuthEnabled;

        [JsonProperty]
        public bool enableDriver;

        [JsonProperty]
        public ServicePlan servicePlan;

        [JsonProperty]
        public string uid;

        [JsonProperty]
        public long signUpTimeInMills;

        [JsonProperty]
        public string giftTaskServer;

        [JsonProperty]
        public string giftMoneyReportHost;

        [JsonProperty]
        public bool enableAtomicDirMove;

        /// <summary>
        /// Json.NET needs this parameterless constructor to create the object before it sets the
        /// fields.
        /// </summary>
        public UserInfoBean()
        {
        }

        /// <summary>
        /// Runs a fixed sequence of checks through Preconditions: a non-empty userChannel, at least
        /// one sandbox, per-sandbox fields, a default sync folder, cometSubServer, and each
        /// alternate endpoint's appServer and cometSubServer.
        /// </summary>
        public void SanityCheck()
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(this.userChannel));

            // A null or empty sandbox list is rejected here, before the loop dereferences it.
            Preconditions.CheckArgument(
                this.sandboxes != null && this.sandboxes.Count > 0);

            // Only one default is required, and more are accepted; flags of [false, true, true]
            // pass.
            var isDefaultSyncFolderFound = false;
            foreach (var sandbox in this.sandboxes)
            {
                // The null check has to come before the next line, which reads Length on the same
                // cipher.
                var lanSyncCipher = Preconditions.CheckNotNull(sandbox.LanSyncCipher);
                Preconditions.CheckArgument(
                    sandbox.LanSyncCipher.Length == 32,
                    "接受到的保险柜(运输密)校验序列长度({0})不正确");

                Preconditions.CheckArgument(!string.IsNullOrEmpty(sandbox.ChannelId));
                Preconditions.CheckArgument(sandbox.SandboxId > 0);
                Preconditions.CheckArgument(
                    !string.IsNullOrEmpty(sandbox.Owner));

                if (sandbox.IsDefaultSyncFolder)
                {
                    isDefaultSyncFolderFound = true;
                }
            }

            Preconditions.CheckArgument(
                isDefaultSyncFolderFound,
                "保险柜列表中未指定默认同步文件夹");

            var cometSubServer = Preconditions.CheckNotNull(this.cometSubServer);
            // altEps is checked for null before it is enumerated, and an empty list passes with no
            // endpoint checks.
            var altEps = Preconditions.CheckNotNull(this.altEps);
            foreach (var altEP in this.altEps)
            {
                var appServer = Preconditions.CheckNotNull(altEP.appServer);
                var cometServer = Preconditions.CheckNotNull(altEP.cometSubServer);
            }
        }

        public override string ToString()
        {
            // Prints only part of the fields, so uid, servicePlan, usedStorageSize and others are
            // left out. A null string concatenates as empty text, and each list is formatted with
            // its own ToString.
            return "UserInfoBean [" +
                string.Format(
                    "accountExpireLeftTime={0}, ",
                    this.accountExpireLeftTime) +
                string.Format("altEps={0}, ", this.altEps) +
                "cometSubServer=" + cometSubServer + ", " +
                string.Format("cometUseHttps={0}, ", this.cometUseHttps) +
                string.Format("freeDownRate={0}, ", this.freeDownRate) +
                string.Format("freeUpRate={0}, ", this.freeUpRate) +
                "language=" + language + ", " +
                string.Format("phoneVerified={0}, ", this.phoneVerified) +
                string.Format("forcePasscode={0}, ", this.forcePasscode) +
                string.Format("shareOutOfTeam={0}, ", this.shareOutOfTeam) +
                string.Format("freeTrialTeam={0}, ", this.freeTrialTeam) +
                string.Format("remoteWipe={0}, ", this.remoteWipe) +
                string.Format("isPaidUser={0}, ", this.isPaidUser) +
                "nickName=" + this.nickName + ", " +
                string.Format("sandboxes={0}, ", this.sandboxes) +
                string.Format(
                    "totalStorageSize={0}, ",
                    this.totalStorageSize) +
                string.Format("usedDownRate={0}, ", this.usedDownRate) +
                string.Format("usedUpRate={0}, ", this.usedUpRate) +
                "userChannel=" + this.userChannel + ", " +
                string.Format("onlineEdit={0}, ", this.onlineEdit) +
                string.Format(
                    "enableAtomicDirMove={0} ",
                    this.enableAtomicDirMove) +
                "]";
        }
    }

    /// <summary>
    /// Same opt-out JSON mapping as above, holding one list of capability-on-path entries under the
    /// key pathPerms.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class PathPermsBean
    {
        [JsonProperty]
        public List<CapsOnPathBean> pathPerms;

        public PathPermsBean()
        {
        }
    }
}
