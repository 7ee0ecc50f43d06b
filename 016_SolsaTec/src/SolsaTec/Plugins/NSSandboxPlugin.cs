/*
 * Sandbox plugin contract: a priority, a sandbox-support check, content-conflict resolution for
 * two files, and a check that excludes a path from sync.
 */
using System;
using SolsaTec.Common;

namespace SolsaTec.Plugins {
    public interface NSSandboxPlugin {
        int Priority { get; }

        bool IsSandboxSupported(NSSandbox sandbox);
        bool CanResolveConflictContent(RenleniaPath nsPath);
        String ResolveContentConflict(String fileA, String fileB);
        bool ShouldNotSync(RenleniaPath nsPath);
    }
}
