/*
 * A process-wide singleton that reports path capabilities to a driver service over a named pipe.
 * It gathers one string for each path permission of every sandbox that has finished initialising,
 * and sends the list as JSON.
 */
namespace SolsaTec.Driver
{
    using Downstream;
    using log4net;
    using NamedPipeClient;
    using SyvoNor.Utils;
    using System.Collections.Generic;

    public sealed class DriverNotifier
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(DriverNotifier));
        private static readonly DriverNotifier _instance = new DriverNotifier();

        private DriverNotifier()
        {
        }

        public static DriverNotifier Instance
        {
            get { return _instance; }
        }

        public bool UpdatePathCaps()
        {
            var pathCaps = CollectPathCaps();
            // An empty list counts as success, and the pipe is not contacted.
            if (pathCaps.Count <= 0)
            {
                return true;
            }

            var json = JsonUtils.SerializeObject(pathCaps);
            return DriverServicePipeClient.Instance.NotifyPathCapsUpdated(json);
        }

        private List<string> CollectPathCaps()
        {
            var result = new List<string>();
            var sandboxes = Downstream.SandboxRegistry.SandboxRegistry.Instance.Contexts;
            if (sandboxes == null)
            {
                return result;
            }

            foreach (var sandbox in sandboxes)
            {
                // Sandboxes that have not finished initialising, or that have no PathPerms, add
                // nothing.
                if (!sandbox.InitFinished || sandbox.PathPerms == null)
                {
                    continue;
                }

                foreach (var perm in sandbox.PathPerms)
                {
                    // Each entry is the absolute path, a pooled separator, and the numeric caps
                    // value formatted with a pooled format string.
                    var caps = ((int)perm.Caps).ToString(StringPool.GetString(160430));
                    result.Add(perm.Path.ToAbsolutePath() + StringPool.GetString(74167) + caps);
                }
            }

            return result;
        }
    }
}
