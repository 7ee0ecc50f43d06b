/*
 * Builds a map for a fixed set of Windows known folders, once per process when Instance is first
 * read. Each entry maps the folder's real path to the same path with its last segment replaced by
 * the name the shell shows for it. The constructor gets each folder's path from
 * SHGetKnownFolderPath, checks that the path exists, and reads the shell title through the Shell32
 * COM object. It then joins that title to the parent directory. A folder that fails at any step is
 * left out of the map, and the remaining folders are still processed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Pri.LongPath;

namespace SolsaTec.Badge.Common
{
    /// <summary>
    /// 句柄已知文件夹的本地化名称
    /// </summary>
    public class LocalizedKnownFolder
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LocalizedKnownFolder));

        /// <summary>
        /// Known folder full path => Localized directory full path
        /// </summary>
        private static readonly Dictionary<string, string> LocalizedFullPathMap = new Dictionary<string, string>();

        /// <summary>
        /// 仅在需要时生成的单一实例
        /// </summary>
        private static readonly Lazy<LocalizedKnownFolder> SingleInstance = new Lazy<LocalizedKnownFolder>(() => new LocalizedKnownFolder());

        /// <summary>
        /// 全局访问点
        /// </summary>
        public static LocalizedKnownFolder Instance => SingleInstance.Value;

        /// <summary>
        /// Known folder full path => Localized directory full path
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyDictionary<string, string> LocalizedPathMap => new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(LocalizedFullPathMap);

        [DllImport("Shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
        private static extern int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, [MarshalAs(UnmanagedType.LPWStr)] out string pszPath);

        /// <summary>
        /// Private, so the Lazy field is the only way to build an instance; Lazy's default mode
        /// runs this at most once, even when several threads read Instance for the first time
        /// together.
        /// </summary>
        private LocalizedKnownFolder()
        {
            LocalizedFullPathMap.Clear();
            foreach (var id in new List<Guid>
                     {
                         Guid.Parse("{5399E694-6CE5-4D6C-8FCE-1D8870FDCBA0}"),
                         Guid.Parse("{1777F761-68AD-4D8A-87BD-30B759FA33DD}"),
                         Guid.Parse("{A520A1A4-1780-4FF6-BD18-167343C5AF16}"),
                         Guid.Parse("{374DE290-123F-4565-9164-39C4925E467B}"),
                         Guid.Parse("{1B3EA5DC-B587-4786-B4EF-BD1DC332AEAE}"),
                         Guid.Parse("{33E28130-4E1E-4676-835A-98395C3BC3BB}"),
                         Guid.Parse("{336D5EBD-25E8-4ec0-A466-C753447E4A0C}"),
                     })
            {
                // Each folder gets its own try block, so a failure drops only that folder. This
                // includes Add throwing when two ids resolve to the same path.
                try
                {
                    var fullPath = GetFullPath(id);
                    if (!Directory.Exists(fullPath))
                    {
                        continue;
                    }

                    // An empty title means the shell lookup failed, and such a folder gets no
                    // entry.
                    var localizedName = GetLocalizedNameByFullPath(fullPath);
                    if (string.IsNullOrEmpty(localizedName))
                    {
                        continue;
                    }

                    var parentDictionary = Directory.GetParent(fullPath);
                    // A path with no parent is a drive root, so the bare display name is stored
                    // instead of a combined path.
                    if (null == parentDictionary)
                    {
                        Logger.Info($"Get [{localizedName}] failed, direct localizedName due to fullPath[{fullPath}] is disk root");
                        LocalizedFullPathMap.Add(fullPath, localizedName);
                        continue;
                    }

                    // Example: X:\Home\Docs whose shell title is Dokumente is mapped to
                    // X:\Home\Dokumente.
                    var localizedFullName = Path.Combine(parentDictionary.FullName, localizedName);
                    LocalizedFullPathMap.Add(fullPath, localizedFullName);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Get and registered localizedName:[fullPath={fullPath} localizedName={localizedFullName}]");
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn($"Get known folder [{id}] path failed, skip this folder", e);
                }
            }
        }

        /// <summary>
        /// Get knownFolder full path
        /// </summary>
        /// <returns>The known folder full path, <see cref="string.Empty"/> if failed</returns>
        private string GetFullPath(Guid knownFolderId)
        {
            try
            {
                // The return value is an HRESULT, and any non-negative value counts as success;
                // with no flags and a zero token, the path is the current user's.
                if (0 <= SHGetKnownFolderPath(ref knownFolderId, 0, IntPtr.Zero, out var pszPath))
                {
                    return pszPath;
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"Get known folder [{knownFolderId}] realPath failed", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the localized directory name from the shell
        /// </summary>
        /// <param name="fullPath">The directory must be a known folder</param>
        /// <returns>The localized directory name, <see cref="string.Empty"/> if failed</returns>
        private string GetLocalizedNameByFullPath(string fullPath)
        {
            Shell32.Shell shell = null;
            try
            {
                shell = new Shell32.Shell();
                // NameSpace gives the shell folder object for the path, and Title is its display
                // name. If NameSpace yields null, the resulting exception is caught and the method
                // returns an empty string.
                return shell.NameSpace(fullPath).Title;
            }
            catch (Exception e)
            {
                Logger.Warn($"Get localized name by fullPath[{fullPath}] failed, trigger gernerate from win32 api" , e);
            }
            finally
            {
                if (null != shell)
                {
                    // Releasing in finally drops the COM reference whether or not reading the
                    // title succeeded.
                    Marshal.ReleaseComObject(shell);
                }
            }

            return string.Empty;
        }
    }
}
