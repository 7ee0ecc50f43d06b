/*
 * Holds the path, directory flag, MTime, CTime, size and FileId of one placeholder entry as plain
 * settable properties. No setter checks or converts its value, so a null path, a negative Size or
 * a DateTime left unset (DateTime.MinValue) passes through unchanged.
 */
namespace Renlenia.StorageProvider.Models
{
    using System;

    public class CloudFilePlaceholderCreateInfo
    {
        private string _fullPath;
        private bool _isDir;
        private DateTime _mTime;
        private DateTime _cTime;
        private long _size;
        /// <summary>
        /// Stays 0 until FileId is set.
        /// </summary>
        private long _fileId;

        public string FullPath
        {
            get => _fullPath;
            set => _fullPath = value;
        }

        public bool IsDir
        {
            get => _isDir;
            set => _isDir = value;
        }

        public DateTime MTime
        {
            get => _mTime;
            set => _mTime = value;
        }

        public DateTime CTime
        {
            get => _cTime;
            set => _cTime = value;
        }

        public long Size
        {
            get => _size;
            set => _size = value;
        }

        public long FileId
        {
            get => _fileId;
            set => _fileId = value;
        }
    }
}
