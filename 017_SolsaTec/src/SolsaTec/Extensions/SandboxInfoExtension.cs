/*
 * Adds methods to SandboxInfo. One copies the local sync path from the sandbox registry, found by
 * the sandbox id. The others build web page URLs from the id and SandboxMagic through
 * WebUrlHelper.
 */
using Renlenia.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using System.Diagnostics.CodeAnalysis;

using SolsaTec.Common;
namespace SolsaTec.Extensions
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class SandboxInfoExtension
    {
        public static void LoadLocalSandbox(this SandboxInfo sandboxInfo)
        {
            var sb = Downstream.SandboxRegistry.SandboxRegistry.Instance.FindContextById(sandboxInfo.SandboxId);

            // If the registry has no context for this id, or the context has no Name, the sync
            // location is left unchanged.
            if (sb?.Name != null)
            {
                sandboxInfo.SetSyncLocation(sb.Name.LocalAbsPath);
            }
        }

        public static string GetShareUrl(this SandboxInfo sandboxInfo)
        {
            return WebUrlHelper.GetSyncFolderPubPageUrl(sandboxInfo.SandboxId, sandboxInfo.SandboxMagic);
        }

        public static string GetWebAccessUrl(this SandboxInfo sandboxInfo)
        {
            // The browse URL opens at the sandbox's root path "/".
            return WebUrlHelper.GetBrowseFileUrl(sandboxInfo.SandboxId, sandboxInfo.SandboxMagic, "/");
        }
    }
}
