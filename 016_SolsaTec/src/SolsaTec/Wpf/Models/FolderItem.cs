/*
 * The folder-list entries share the empty EmptyFolderItem base, so one list can hold real folders
 * and error rows. FolderItem computes its display texts and capabilities once from a sandbox and a
 * path, and ErrorFolderItem carries a message together with a command to reload.
 */
using SolsaTec.Helpers;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Helpers;

namespace SolsaTec.Wpf.Models
{
    public class EmptyFolderItem
    {
    }

    public class FolderItem : EmptyFolderItem
    {
        private readonly SandboxInfo sandboxInfo;
        private readonly string path;
        private readonly string displayPath;
        private readonly string displayName;
        private readonly SandboxACL.Caps caps;

        public FolderItem(SandboxInfo info, string path)
        {
            this.path = path;
            bool root = RenleniaPathHelper.IsRootPath(path);
            // At the root both texts are just the sandbox name. Otherwise the path is appended
            // with no separator added, so name "Team" and path "/docs" give "Team/docs".
            displayPath = root ? info.Name : info.Name + path;
            displayName = root ? info.Name : RenleniaPathHelper.GetName(path);
            sandboxInfo = info;
            // Capabilities come from matching the path against the sandbox's PathPerms. They are
            // not recomputed if those permissions change later.
            caps = RenleniaPathHelper.GetPathCaps(path, info.PathPerms);
        }

        public SandboxInfo SandboxInfo => sandboxInfo;

        public string Path => path;

        public string DisplayPath => displayPath;

        public string DisplayName => displayName;

        public SandboxACL.Caps Caps => caps;
    }

    public class ErrorFolderItem : EmptyFolderItem
    {
        private readonly string errorMessage;

        public ErrorFolderItem(string errorMessage, System.Windows.Input.ICommand reloadCommand)
        {
            this.errorMessage = errorMessage;
            ReloadCommand = reloadCommand;
        }

        public string ErrorMessage => errorMessage;

        public System.Windows.Input.ICommand ReloadCommand { get; }
    }
}
