namespace SolsaTec.Connection
{
    /// <summary>
    /// Names (and the few fixed values) of the request parameters and JSON body fields RenleniaRequest
    /// sends. Where the older request builders send the same call, the name is the one they use.
    /// </summary>
    public static class RenleniaApiConstants
    {
        public const string ACEList = "aclist";
        public const string ACLID = "acl";
        public const string BasisVersion = "basisVersion";
        public const string BlockList_Name = "blockList";
        public const string CcToMyself = "ccToMyself";
        public const string ChannelId = "channelId";
        public const string CompanyName = "companyName";
        public const string ContentType = "type";
        public const string CreateFileType = "createFileType";
        public const string CreateFileType_RESTORE = "RESTORE";
        public const string CreateFileType_SPECIAL = "SPECIAL";
        public const string CreateFileType_TEAM_USER_GUIDANCE_FILE = "TEAM_USER_GUIDANCE_FILE";
        public const string CustomTicket = "customTicket";
        public const string Description = "desc";
        public const string DestPath = "destPath";
        public const string DeviceToken = "deviceToken";
        public const string DoNotSync = "doNotSync";
        public const string DownloadDisabled = "downloadDisabled";
        public const string Email = "email";
        public const string EmailBody = "body";
        public const string EnableUpload = "enableUpload";
        public const string EventID = "fromEventId";
        public const string Exp = "exp";
        public const string ExpiredTime = "expirationMillsSinceEpoch";
        public const string FileLocked = "toLock";
        public const string FirstPath = "firstPath";
        public const string FirstVersion = "firstVersion";
        public const string ForceUnlock = "forceUnlock";
        public const string ForceUnlockImmediately = "forceUnlockImmediately";
        public const string FromPath = "versionedPath";
        public const string GID = "gid";
        public const string GroupIDList = "groupIds";
        public const string HexMd5 = "hash";
        public const string HostFilePath = "hostFilePath";
        public const string IfPortalDownload = "ifPortalDownload";
        public const string ImgName = "imgName";
        public const string JobId = "jobId";
        public const string JobSignature = "jobSignature";
        public const string LocalIP = "peerIp";
        public const string MachineName = "machineName";
        public const string Marker = "marker";
        public const string Name = "name";
        public const string NickName = "nickName";
        public const string OEMID = "oemId";
        public const string OperationType = "order";
        public const string OperationType_BROWSE = "desc";
        public const string OperationType_POLL = "false";
        public const string Password = "passwd";
        public const string Path = "path";
        public const string PhoneCheckCode = "passcode";
        public const string PreETag = "notifyETag";
        public const string PreReqTs = "peerTs";
        public const string PublishPassword = "passwd";
        public const string PublishedKey = "pubKey";
        public const string RandStr = "randStr";
        public const string Recipients = "recipients";
        public const string Reusable = "reusable";
        public const string SecondPath = "secondPath";
        public const string SecondSanboxId = "secondSandboxid";
        public const string SecondSandboxMagic = "secondSandboxMagic";
        public const string Sig = "sig";
        public const string Size = "size";
        public const string SubscribeList = "channelRequests";
        public const string TFPasscode = "tfPasscode";
        public const string Tblid = "tblId";
        public const string Ticket = "ticket";
        public const string Token = "token";
        public const string UUID = "uuid";
        public const string UserName = "username";
        public const string VerifyPhoneNumber = "phoneNumber";
        public const string Version = "version";
        public const string WantSearchablePermission = "space";
    }
}
