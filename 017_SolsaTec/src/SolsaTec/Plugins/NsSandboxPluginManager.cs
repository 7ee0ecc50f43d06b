using System.Collections.Generic;
using System.Linq;
using SolsaTec.Common;

namespace SolsaTec.Plugins
{
    /// <summary>
    /// The sync-folder plugins of the client. A sync folder gets the supporting plugin with the
    /// lowest Priority value, or none.
    /// </summary>
    public sealed class NsSandboxPluginManager
    {
        public static NsSandboxPluginManager Instance { get; } = new NsSandboxPluginManager();

        private readonly List<INsSandboxPlugin> plugins = new List<INsSandboxPlugin>();

        private NsSandboxPluginManager()
        {
        }

        public INsSandboxPlugin GetPlugin(NSSandbox sandbox)
        {
            lock (plugins)
            {
                return plugins.Where(plugin => plugin.IsSandboxSupported(sandbox))
                    .OrderBy(plugin => plugin.Priority)
                    .FirstOrDefault();
            }
        }
    }
}
