/*
 * Describes one file that failed to sync: its path, a reason code, and whether the failure was
 * upstream or downstream. The constructor derives a display file name and parent folder from the
 * path once, doubling square brackets through EscapeMarkup. ErrorReason turns the reason code into
 * a localized message through a static table, and IsExists checks the path on disk each time it is
 * read.
 */
using Downstream;
using SyvoNor;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Text;

namespace SolsaTec.Common
{
    public class SyncErrorInfo
    {
        private readonly SyncErrorType syncErrorType;

        private readonly SyncErrorReason syncErrorReason;

        private readonly string fileName;

        private readonly string filePath;

        private readonly string parentFolder;

        /// <summary>
        /// filePath is set before the derived fields because they read it through the FilePath
        /// property. A rooted path such as C:\a[1]\b.txt gives parent folder C:\a[[1]] and file
        /// name b.txt; a relative path is kept whole as the parent folder.
        /// </summary>
        public SyncErrorInfo(string filePath, SyncErrorReason reason, SyncErrorType type)
        {
            this.syncErrorReason = reason;
            this.filePath = filePath;
            this.parentFolder = this.EscapeMarkup(Path.IsPathRooted(this.FilePath) ? Path.GetDirectoryName(this.FilePath) : this.FilePath);
            this.fileName = this.EscapeMarkup(Path.GetFileName(this.FilePath));
            this.syncErrorType = type;
        }

        /// <summary>
        /// Maps each reason to its resource string; ErrorReason falls back to the Unknown entry for
        /// any reason not listed here.
        /// </summary>
        private static readonly Dictionary<SyncErrorReason, string> REASON_2_DESC
            = new Dictionary<SyncErrorReason, string>
        {
            {
                SyncErrorReason.Unknown,
                StringResources.SYNC_ERROR_REASON_UNKNOWN
            },
            {
                SyncErrorReason.ExceedSingleFileSizeLimit,
                StringResources.SYNC_ERROR_REASON_LIMIT_UPLOAD_SIZE
            },
            {
                SyncErrorReason.PotentialMalwares,
                StringResources.SYNC_ERROR_REASON_MAYBE_VIRUS
            },
            {
                SyncErrorReason.IllegalCharactersInPath,
                StringResources.SYNC_ERROR_REASON_SPECIAL_CHARACTER
            },
            {
                SyncErrorReason.WindowsReservedNames,
                StringResources.SYNC_ERROR_REASON_RESERVED_NAME
            },
            {
                SyncErrorReason.NameEndsWithSpaceOrPeriod,
                StringResources.SYNC_ERROR_REASON_NAME_ENDS_WITH_SPACE_OR_PERIOD
            },
            {
                SyncErrorReason.PermissionDenied,
                StringResources.SYNC_ERROR_REASON_PERMISSION_DENIED
            },
            {
                SyncErrorReason.OutSideOfSandboxes,
                StringResources.SYNC_ERROR_REASON_OUTSIDE_OF_SANDBOXES
            },
            {
                SyncErrorReason.TempFile,
                StringResources.SYNC_ERROR_REASON_TEMP_FILE
            },
            {
                SyncErrorReason.HiddenFile,
                StringResources.SYNC_ERROR_REASON_HIDDEN_FILE
            },
            {
                SyncErrorReason.IgnoredByUserRules,
                StringResources.SYNC_ERROR_REASON_IGNORED_BY_USER_RULES
            },
            {
                SyncErrorReason.PathExtremelyLong,
                StringResources.SYNC_ERROR_REASON_PATH_EXTREMELY_LONG
            },
            {
                SyncErrorReason.NotAcceptableByServer,
                StringResources.SYNC_ERROR_REASON_NOT_ACCEPTABLE_BY_SERVER
            },
            {
                SyncErrorReason.RemoteWipedFile,
                StringResources.SYNC_ERROR_REASON_REMOTE_WIPED_FILE
            },
            {
                SyncErrorReason.LockedSubFilePreventDirMove,
                StringResources.SYNC_ERROR_REASON_LOCKED_SUBFILE_PREVENT_DIR_MOVE
            },
            {
                SyncErrorReason.UnpopulatedDirCannotBeMoved,
                StringResources.SYNC_ERROR_REASON_UNPOPULATED_DIR_CANNOT_BE_MOVED
            }
        };

        /// <summary>
        /// Null or empty input is returned as is; otherwise each [ becomes [[ and each ] becomes
        /// ]], so "a[b]" becomes "a[[b]]".
        /// </summary>
        private string EscapeMarkup(string str)
        {
            return string.IsNullOrEmpty(str) ? str : new StringBuilder(str).Replace("[", "[[").Replace("]", "]]").ToString();
        }

        public SyncErrorType SyncErrorType
        {
            get { return this.syncErrorType; }
        }

        /// <summary>
        /// Not cached: every read queries the file system, so the result can change between reads.
        /// </summary>
        public bool IsExists
        {
            get { return IOUtils.Exists(this.FilePath); }
        }

        public SyncErrorReason SyncErrorReason
        {
            get { return this.syncErrorReason; }
        }

        /// <summary>
        /// The reason as the number stored in the sync_errors table.
        /// </summary>
        public int IntReason
        {
            get { return (int)this.syncErrorReason; }
        }

        /// <summary>
        /// Checks ContainsKey first, so an unmapped enum value yields the Unknown message instead
        /// of a KeyNotFoundException.
        /// </summary>
        public string ErrorReason
        {
            get
            {
                return REASON_2_DESC.ContainsKey(this.SyncErrorReason)
                    ? REASON_2_DESC[this.SyncErrorReason]
                    : REASON_2_DESC[SyncErrorReason.Unknown];
            }
        }

        /// <summary>
        /// Already escaped at construction, whereas FilePath returns the raw path.
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
        }

        public string FilePath
        {
            get { return this.filePath; }
        }

        public string ParentFolder
        {
            get { return this.parentFolder; }
        }

        /// <summary>
        /// True only for the Upstream type; every other type counts as not upstream.
        /// </summary>
        public bool IsUpstream
        {
            get { return this.SyncErrorType == SyncErrorType.Upstream; }
        }
    }
}
