/*
 * Updates the running application itself. Its current version comes from the executing assembly,
 * so preparation always succeeds. The install uses the shared download, verify and launch path
 * with this task's updater path.
 */
using System;
using System.Reflection;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Upgrade
{
    public partial class SolsaTecUpdateTask : UpdateTaskBase
    {
        private readonly string _updaterPath;
        protected override bool PrepareUpdate()
        {
            CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return true;
        }

        protected override bool UpdateCore(UpdateInfo updateInfo)
        {
            return PrimitiveMethods.InstallUpdate(Path.Combine(updateInfo.TempDir, Path.GetRandomFileName() + "SolsaTec.UpgradePack"), updateInfo.Url, _updaterPath);
        }
    }
}
