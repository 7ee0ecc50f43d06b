using System.Configuration;

namespace Renlenia.Common.Helpers
{
    /// <summary>
    /// Names shared by the client and its helpers.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// Folder of the client under the user's roaming application data (as DirectoryUtils
        /// APPDATA_RENLENIA_DIR).
        /// </summary>
        public const string ApplicationDataName = "Renlenia";

        /// <summary>
        /// Pipe the shell extensions ask for item status and thumbnails (013 IconOverlayPipeClient,
        /// 009 IconOverlayClient).
        /// </summary>
        public const string SHELL_EXT_NAMED_PIPE_NAME = @"\\.\pipe\ShellExtIconOverlayPipe";

        /// <summary>
        /// App setting: how many source-code files may sync before the client warns.
        /// </summary>
        public const string KEY_MAX_CODE_FILE_SYNC_NUMBER = "MaxCodeFileSyncNumber";

        /// <summary>
        /// Web page (absolute URL) the source-code warning opens: app setting "ConfigHomePage".
        /// </summary>
        public static readonly string CONFIG_HOME_PAGE = ConfigurationManager.AppSettings["ConfigHomePage"];
    }
}
