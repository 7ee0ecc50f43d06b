/*
 * Updates the Outlook add-in through the shared update flow. It runs only when the add-in is
 * installed, and it takes the current version from the installed add-in. It installs the package
 * with the add-in's own updater. Afterwards it points the manifest registry value at the folder
 * for the resulting version.
 */
using log4net;
using SolsaTec.OutlookAddIn;
using SyvoNor.Utils;
using System;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Upgrade
{
    public class OutlookAddInUpdateTask : UpdateTaskBase
    {
        private readonly string _updaterPath = AddInHelper.GetAddInUpdaterPath();
        
        public OutlookAddInUpdateTask() : base("Outlook Addin Update")
        {
        }
        
        protected override bool PrepareUpdate()
        {
            bool installed = RegistryUtils.IsOutlookAddinInstalled();
            if (installed)
            {
                CurrentVersion = AddInHelper.GetInstalledOutlookAddInVersion();
            }
            return installed;
        }
        
        protected override bool UpdateCore(UpdateInfo updateInfo)
        {
            return PrimitiveMethods.InstallUpdate(Path.Combine(updateInfo.TempDir, Path.GetRandomFileName() + "MileBex.UpgradePack"), updateInfo.Url, _updaterPath);
        }

        protected override void OnCompleted(Version currentVersion, bool isNew)
        {
            if (AddInHelper.UpdateAddInManifestRegValue(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_updaterPath)), currentVersion.ToString(3))))
            {
                CurrentVersion = currentVersion;
                Logger.Info($"Outlook Addin Manifest file reg value updated to: {CurrentVersion}");
            }
            else
            {
                Logger.Info("Outlook Addin Manifest file reg value update failed, keep the previous value");
            }
        }
    }
}
