namespace SolsaTec.Helpers
{
    /// <summary>
    /// Texts and fixed names used by NetFxUpgrader and NamespaceExtensionHelper. The original is a
    /// resource table (SolsaTec.Resources.NetFrameworkResources) that did not come with the client;
    /// it is kept in SolsaTec.Helpers, its callers' namespace, because a SolsaTec.Resources
    /// namespace would hide the `Resources` class (SolsaTec.Properties) that other files name,
    /// so its entries are written here: the log and check messages in plain English, the file and
    /// registry names from the rest of the tree. The maintenance service's and the namespace
    /// installer's switch names are not in the tree; the values below are assumed and need checking
    /// against those programs.
    /// </summary>
    internal static class NetFrameworkResources
    {
        // The maintenance service (the same file IntegrityDetectionHelper and SelfUpdate start).
        internal const string MAINTENANCE_EXE_NAME = "MaintenanceService.exe";

        // Assumed switch names of the maintenance service: start a process, without the service's
        // token, as the signed-in user.
        internal const string PARAM_START_PROCESS = "/startprocess";
        internal const string PARAM_NOT_USE_TOKEN = "/notusetoken";
        internal const string PARAM_RUN_AS_USER = "/runasuser";

        // The shell namespace root (013 NsRoot's class id) under HKEY_CLASSES_ROOT.
        internal const string NAMESPACE_EXT_HANDLER = @"CLSID\{C18463BF-812E-4BA5-ABD3-C5EA6C473AE2}";

        // Options of the namespace installer (005 ShellExtensionRegistrar reads the first argument
        // without its leading '-' or '/'); "Uninstall" is the name it checks, the others assumed.
        internal const string install_namespace_ext = "/Install";
        internal const string force_install_namespace_ext = "/ForceInstall";
        internal const string uninstall_namespace_ext = "/Uninstall";
        internal const string toggle_namespace_location = "/ToggleLocation";

        internal const string utils_web_site_root_is_null_or_empty = "The web site root is null or empty.";
        internal const string utils_fx_upgrader_error_no_upgrade_info = "No .NET Framework upgrade information (download URL or local path).";
        internal const string utils_fx_upgrader_download_integrity_check_failed = "The downloaded installer for {0} failed its integrity check.";
        internal const string utils_fx_upgrader_upgrade_already_started = "The upgrade to {0} has already started.";
        internal const string utils_fx_upgrader_failed_to_upgrade = "Failed to upgrade to {0}.";
        internal const string utils_fx_upgrader_launch_installer_for = "Launching the installer for {0}.";
        internal const string utils_fx_upgrader_failed_to_launch_installer_for = "Failed to launch the installer for {0}.";
        internal const string utils_local_path_null_or_empty = "The local path is null or empty.";
        internal const string utils_sha1_null_or_empty = "The SHA-1 checksum is null or empty.";
        internal const string utils_canntot_compute_sha1_for = "Cannot compute the SHA-1 checksum for ";
        internal const string warn_failed_to_check_namespace_ext_install_status = "Failed to check whether the namespace extension is installed.";
    }
}
