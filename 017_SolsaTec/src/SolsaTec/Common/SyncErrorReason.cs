namespace SolsaTec.Common
{
    /// <summary>
    /// Why an item was not synced. The first five keep the order of SyncErrorsReason, whose values
    /// are the ones stored in the sync_errors table.
    /// </summary>
    public enum SyncErrorReason
    {
        Unknown,
        ExceedSingleFileSizeLimit,
        PotentialMalwares,
        IllegalCharactersInPath,
        WindowsReservedNames,
        NameEndsWithSpaceOrPeriod,
        PermissionDenied,
        OutSideOfSandboxes,
        TempFile,
        HiddenFile,
        IgnoredByUserRules,
        PathExtremelyLong,
        NotAcceptableByServer,
        RemoteWipedFile,
        DescendantOfUnpopulatedDir,
        UnpopulatedDirCannotBeMoved,
        LockedSubFilePreventDirMove
    }
}
