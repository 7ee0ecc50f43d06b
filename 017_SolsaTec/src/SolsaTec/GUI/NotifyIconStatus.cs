namespace SolsaTec.GUI
{
    /// <summary>
    /// The status of the notify icon shown in the tray area.
    /// </summary>
    public enum NotifyIconStatus
    {
        /// <summary>
        /// Syncing, Online and Offline come first; the later members are error, upgrade and
        /// migration states.
        /// </summary>
        Syncing,
        Online,
        Offline,
        TrafficRateExhausted,
        ProAccountRateExhausted,
        AuthFailed,
        ToBeUpgraded,
        StartRenleniaDirMigration,
        CompleteRenleniaDirMigration,
        FailedRenleniaDirMigration,
        ExceedRestartLimit,
        Error,
        Paused,
        SandboxOwnerExpired,
        StorageExhausted,
        /// <summary>
        /// None sits last, so it is not the default value of this enum.
        /// </summary>
        None,
    }
}
