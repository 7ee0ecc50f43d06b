namespace SolsaTec.Badge.NamedPipe
{
    /// <summary>
    /// Names of the two badge pipes, one per direction: the client listens on BadgeToRenleniaV3,
    /// the badge on RenleniaToBadgeV3 (the names the client dials and serves).
    /// </summary>
    public static class BadgeNamedPipeIdentity
    {
        public const string BadgeToRenleniaV3 = "BadgeGrpcNamedPipe.BadgeToRenleniaV3";
        public const string RenleniaToBadgeV3 = "BadgeGrpcNamedPipe.RenleniaToBadgeV3";
    }
}
