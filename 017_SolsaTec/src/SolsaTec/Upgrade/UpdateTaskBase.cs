/*
 * Template for one updatable component. Update runs PrepareUpdate, then picks a channel and a
 * target with RequireUpdate. It calls UpdateCore only when a newer version exists, then raises
 * Completed or Error. Subclasses supply UpdateCore and may override preparation, completion and
 * the channel decision. CurrentVersion is the state they share: preparation sets it and completion
 * replaces it.
 */
using log4net;
using System;

namespace SolsaTec.Upgrade
{
    public abstract class UpdateTaskBase
    {
        public event Action Completed;
        public event Action Error;

        private Version _currentVersion = new Version();

        protected UpdateTaskBase(string name)
        {
            Name = name;
        }

        protected static readonly ILog Logger = LogManager.GetLogger(typeof(UpdateTaskBase));

        public Version CurrentVersion
        {
            get { return _currentVersion; }
            protected set { _currentVersion = value; }
        }

        public string Name { get; }

        /// <summary>
        /// Returns without raising either event when preparation fails or leaves CurrentVersion
        /// null. When no update is needed, completion is still reported, with the unchanged current
        /// version and isNew false.
        /// </summary>
        public void Update(LatestVersionInfo latestVersionInfo, string tmpDir)
        {
            bool isReady = PrepareUpdate();
            if (!isReady || CurrentVersion == null)
            {
                return;
            }
            UpdateInfo updateInfo;
            bool isNew = RequireUpdate(latestVersionInfo, tmpDir, out updateInfo);
            bool isOk = !isNew || UpdateCore(updateInfo);
            if (isOk)
            {
                NotifyCompleted(updateInfo?.Version ?? CurrentVersion, isNew);
            }
            else
            {
                NotifyError();
            }
        }

        protected abstract bool UpdateCore(UpdateInfo updateInfo);

        protected virtual bool PrepareUpdate()
        {
            return true;
        }

        protected virtual void OnCompleted(Version currentVersion, bool isNew)
        {
            CurrentVersion = currentVersion;
        }

        protected virtual void OnError()
        {
        }

        private void NotifyCompleted(Version newVersion, bool isNew)
        {
            OnCompleted(newVersion, isNew);
            Completed?.Invoke();
        }

        private void NotifyError()
        {
            Error?.Invoke();
        }

        /// <summary>
        /// An experimental user is compared only with the experimental version, and everyone else
        /// only with the stable one. For example, current 1.0 with experimental 1.1 gives an update
        /// to 1.1. An equal or higher current version gives null and false.
        /// </summary>
        protected virtual bool RequireUpdate(LatestVersionInfo metadata, string tmpDir, out UpdateInfo updateInfo)
        {
            bool experimentalUser = IsExperimentalEnabled(metadata);
            if (experimentalUser && CurrentVersion < metadata.ExperimentalVersion)
            {
                updateInfo = new UpdateInfo(metadata.ExperimentalVersion, metadata.ExperimentalUrl, tmpDir);
                return true;
            }
            if (!experimentalUser && CurrentVersion < metadata.StableVersion)
            {
                updateInfo = new UpdateInfo(metadata.StableVersion, metadata.StableUrl, tmpDir);
                return true;
            }
            updateInfo = null;
            return false;
        }

        protected virtual bool IsExperimentalEnabled(LatestVersionInfo verInfo)
        {
            return PrimitiveMethods.IsExperimentalEnabled(verInfo);
        }
    }
}
