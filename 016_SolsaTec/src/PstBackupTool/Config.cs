/*
 * Builds the fixed names and paths used for PST backup and restore, and creates the local
 * directories they need the first time the class is touched. The cache folder sits under the
 * system temp path. The backup folder sits under the user's roaming application data folder, and
 * the backup manifest goes in a .manifest subfolder of it. The restore manifest lives in the cache
 * folder. NS_MANIF_PATH is a slash-separated path built by string concatenation, not by
 * Path.Combine.
 */
using Pri.LongPath;
using System;
using System.Diagnostics.CodeAnalysis;

namespace PstBackupTool
{
    public static class Config
    {
        public static readonly string PST_BACKUP_DIR_NAME = "outlook";
        public static readonly string MANIF_DIR_NAME = ".manifest";
        public static readonly string BACKUP_MANIF_FILE_NAME = "backup.manif";
        public static readonly string RESTORE_MANIF_FILE_NAME = "restore.manif";

        public static readonly string TMP_PATH = Pri.LongPath.Path.GetTempPath();
        public static readonly string PST_CACHE_PATH = Pri.LongPath.Path.Combine(TMP_PATH, "renlenia_pstCache");

        /// <summary>
        /// Static field initializers run in declaration order, so this field must stay above
        /// PST_BACKUP_PATH, which reads it.
        /// </summary>
        private static readonly string userFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private static readonly string PST_BACKUP_PATH = Pri.LongPath.Path.Combine(userFolder, PST_BACKUP_DIR_NAME);

        public static readonly string PSTBACKUP_MANIF_DIR = Pri.LongPath.Path.Combine(PST_BACKUP_PATH, MANIF_DIR_NAME);
        public static readonly string PSTBACKUP_MANIF_PATH = Pri.LongPath.Path.Combine(PSTBACKUP_MANIF_DIR, BACKUP_MANIF_FILE_NAME);

        public static readonly string PSTRESTORE_MANIF_PATH = Pri.LongPath.Path.Combine(PST_CACHE_PATH, RESTORE_MANIF_FILE_NAME);
        public static readonly string NS_MANIF_PATH = "/" + PST_BACKUP_DIR_NAME + "/" + BACKUP_MANIF_FILE_NAME;

        static Config()
        {
            // Runs after all field initializers. PST_BACKUP_PATH is created before
            // PSTBACKUP_MANIF_DIR, which is its child.
            CreateDirecotryIfNeeded(PST_CACHE_PATH);
            CreateDirecotryIfNeeded(PST_BACKUP_PATH);
            CreateDirecotryIfNeeded(PSTBACKUP_MANIF_DIR);
        }

        private static void CreateDirecotryIfNeeded(string path)
        {
            if (!Pri.LongPath.Directory.Exists(path))
            {
                Pri.LongPath.Directory.CreateDirectory(path);
            }
        }
    }
}
