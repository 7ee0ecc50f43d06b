/*
 * Finishes a light app update under the apps root. When a new version has been installed, it runs
 * an external registry modifier against XML files in the newest version directory to change file
 * associations, and notifies the launcher about chromium binaries. On every completion it then
 * removes old versions. The modifier is started through the maintenance service with a UAC
 * fallback and gets placeholder arguments that map names to user and machine folders. An old
 * version directory counts as deletable only if its executable can be deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using SolsaTec.Wpf.Infrastructure;
using SolsaTec.Wpf.Infrastructure.Constants;
using SyvoNor.Utils;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;

namespace SolsaTec.Wpf.Apps
{
    public class LightAppUpdateTask : SimpleUpdateTask
    {
        public LightAppUpdateTask(string name)
            : base(RenleniaDirectories.AppsRoot, name, true)
        {
        }

        private const string ExecName = "SolsaTec.Wpf.LightApp.exe";
        private const string RemoveFileAssociationFilename = "remove-associated-file.xml";
        private const string AddFileAssociationFilename = "add-associated-file.xml";
        private const string RegistryModifierExecName = "Renlenia.RegistryModifier.exe";

        protected override void OnCompleted(Version currentVersion, bool isNew)
        {
            base.OnCompleted(currentVersion, isNew);
            // The association change and the launcher notice run only for a new version, while old
            // versions are cleaned up on every completion.
            if (isNew)
            {
                ModifyFileAssociation();
                // Light app will extract chromium binaries at first time, so we need notify the mainapp update chromium binaries.
                AppLauncher.NotifyLightAppExtractChromiumBinaries();
            }

            DeleteOldVersions();
        }

        private void ModifyFileAssociation()
        {
            var newVersionDirectory = GetMaxVersionDirectory();
            var firstTimeAddFileAssociationFilePath = Path.Combine(newVersionDirectory,
                                                                   AddFileAssociationFilename);
            var firstTimeRemoveFileAssociationFilePath = Path.Combine(newVersionDirectory,
                                                                      RemoveFileAssociationFilename);
            // If the remove file is missing, this call returns false and the add file is applied
            // with --add instead. Either way, the add file is then passed once more without --add.
            if (!TryAddOrRemoveFileAssociation(firstTimeRemoveFileAssociationFilePath, true))
            {
                TryAddOrRemoveFileAssociation(firstTimeAddFileAssociationFilePath, true);
            }

            TryAddOrRemoveFileAssociation(firstTimeAddFileAssociationFilePath, false);
        }

        private static bool TryAddOrRemoveFileAssociation(string registryModificationFilePath, bool isAdd)
        {
            // A missing XML file returns false without starting anything, which is what makes the
            // fallback in ModifyFileAssociation work.
            if (!File.Exists(registryModificationFilePath))
                return false;

            // This extension cannot be modified within Per-User
            var registryModifierPath = Path.Combine(RenleniaDirectories.Current, RegistryModifierExecName);
            if (!File.Exists(registryModifierPath))
            {
                // A missing helper throws instead of returning false, so the exception leaves
                // OnCompleted before the launcher notice and DeleteOldVersions run.
                throw new FileNotFoundException(
                    $"Can't find {RegistryModifierExecName}, this extension "
                    + "cannot be modified within RenleniaPE's Per-User",
                    registryModifierPath);
            }

            var argument = new List<string>()
                           {
                               $"--path=\"{registryModificationFilePath}\""
                           };
            if (isAdd)
            {
                argument.Add("--add");
            }

            argument.AddRange(GetUserAppDataPaths());
            // Launcher flags and the helper path come first. Only the helper's own arguments make
            // the command line of the elevated fallback (the third parameter).
            var arguments = new List<string>
                            {
                                "--no-block",
                                "--no-release-folder",
                                registryModifierPath
                            };
            arguments.AddRange(argument);

            // For an add, the helper gets --path="<xml>", then --add, then three --placeholder
            // entries. The result is whatever the launcher call reports.
            return ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(registryModifierPath,
                                                                                  arguments.ToArray(),
                                                                                  string.Join(" ", argument),
                                                                                  null);

            IEnumerable<string> GetUserAppDataPaths()
            {
                // Entries read name:path, and a SpecialFolder value interpolates as its name, e.g.
                // "ApplicationData:". Trimming the trailing separator makes GetDirectoryName
                // return the parent: "C:\A\B\" gives "C:\A". Each is passed as
                // --placeholder={<name>}=path, the form the registry modifier reads.
                var userPaths = new List<string>
                                {
                                    $"{Environment.SpecialFolder.ApplicationData}:{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}",
                                    $"renlenia:{Path.GetDirectoryName(RenleniaDirectories.Current.TrimEnd(Path.DirectorySeparatorChar))}",
                                    $"{Environment.SpecialFolder.CommonApplicationData}:{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}"
                                };
                // Splitting into at most two parts keeps any colons in the path, so
                // "renlenia:C:\A" gives "renlenia" and "C:\A", and then
                // --placeholder="{<renlenia>}=C:\A".
                return userPaths.Select(x => x.Split(new[] { ':' }, 2)).Select(x => $"--placeholder=\"{{<{x[0]}>}}={x[1]}\"");
            }
        }

        protected override bool CanDelete(string directoryPath)
        {
            try
            {
                // The delete succeeds only if the executable is not locked or otherwise blocked,
                // and a successful check also removes that file. Any exception is treated as not
                // deletable.
                File.Delete(Path.Combine(directoryPath, ExecName));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
