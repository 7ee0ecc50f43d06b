/*
 * Holds a favorited path and builds its DisplayFileInfo from a resolved target, while LocalPath
 * keeps the path exactly as given. For a .nslnk link file, the JSON inside names a sandbox id and
 * a path within that sandbox, and that path is turned into an absolute local path.
 */
using SolsaTec.Helpers;
using SolsaTec.Wpf.Mvvm;
using SolsaTec.Wpf.Prism;
using SolsaTec.Wpf.Views.Dialogs;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.SolsaTec;
using SyvoNor.SolsaTec.Types;
using Pri.LongPath;
using System;
using System.Windows;
using WpfExtensions.Xaml;

namespace SolsaTec.Wpf.Models
{
    public class FavoritedFileItem
    {
        private const string NSLINK_EXT = ".nslnk";

        private readonly string localPath;
        private readonly DisplayFileInfo fileInfo;

        public FavoritedFileItem(string localPath)
        {
            this.localPath = localPath;
            fileInfo = new DisplayFileInfo(ResolveLocalPath(localPath));
        }

        public string LocalPath => localPath;

        public DisplayFileInfo FileInfo => fileInfo;

        private string ResolveLocalPath(string path)
        {
            try
            {
                // The suffix test ignores case, and placeholder files are never opened here.
                if (path.ToLower().EndsWith(NSLINK_EXT) && !EvroTorPlaceholder.IsPlaceholder(path))
                {
                    var linkExension = SyvoNor.Utils.JsonUtils.DeserializeObject<NsLinkModel>(File.ReadAllText(path));
                    if (linkExension != null)
                    {
                        var s = SandboxInfoStorage.Instance.GetSandboxInfoById(linkExension.SndId);
                        if (s != null)
                        {
                            // The sandbox is loaded before it is used; if it still has no Sandbox
                            // afterwards, resolution falls through to the fallback below.
                            s.LoadLocalSandbox();
                            if (s.Sandbox != null)
                            {
                                return RenleniaPath.FromRenleniaPath(s.Sandbox, linkExension.NsPath).ToAbsolutePath();
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            // This is reached when the path is not a link, when any lookup step yields null, or
            // when any exception is thrown. Every exact-case ".nslnk" occurrence is removed, so
            // "a/b.nslnk" becomes "a/b".
            return path.Replace(NSLINK_EXT, string.Empty);
        }
    }
}
