using SolsaTec.Common;
using System;
using SolsaTec.Commands;

namespace SolsaTec.Plugins
{
    /// <summary>
    /// Hooks that let a plugin change how a particular sandbox syncs.
    /// </summary>
    public interface INsSandboxPlugin
    {
        /// <summary>
        /// The priority defines the order in which we execute the plugin.
        /// The lower the value, the more higher priority.
        /// </summary>
        Int32 Priority { get; }

        /// <summary>
        /// Check if the sandbox is supported by the extension.
        /// </summary>
        Boolean IsSandboxSupported(NSSandbox sandbox);

        /// <summary>
        /// If the content conflict of the <paramref name="nsPath"/> is resolvable.
        /// </summary>
        Boolean CanResolveConflictContent(RenleniaPath nsPath);

        /// <summary>
        /// Self define content resolution.
        /// </summary>
        string ResolveContentConflict(string fileA, string fileB);

        /// <summary>
        /// Check if the file should not sync in the dest sandbox.
        /// </summary>
        Boolean ShouldNotSync(RenleniaPath nsPath);

        /// <summary>
        /// A hook that will be invoked when the architecture knows it is the end of the sync.
        /// </summary>
        void OnSyncCompleted(NSSandbox sandbox);
        
        /// <summary>
        /// Hook that will be exec after downstream update.
        /// </summary>
        void AfterDownstreamUpdate(DownstreamObjectCommand command);
    }
}
