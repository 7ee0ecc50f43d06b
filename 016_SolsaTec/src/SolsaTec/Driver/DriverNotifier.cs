/*
 * Sends the path capabilities of initialized sandbox contexts to the driver service over a named
 * pipe. A single shared instance is reached through Instance. UpdatePathCaps gathers one
 * "path*caps" string per path permission, serializes the list as JSON and hands it to the pipe
 * client.
 */
using App.Resources;
using log4net;
using Newtonsoft.Json;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.NamedPipeClient;
using SyvoNor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolsaTec.Driver
{
    public sealed class DriverNotifier
    {
        private static readonly log4net.ILog logger = LogManager.GetLogger(typeof(DriverNotifier));

        private DriverNotifier()
        {
        }
        private static readonly DriverNotifier _instance = new DriverNotifier();

        public static DriverNotifier Instance
        {
            get
            {
                return _instance;
            }
        }

        // Report capabilities of local files
        public bool UpdatePathCaps()
        {
            var capsMapList = GetCapList();
            // When there is nothing to report, the pipe is never called and the method reports
            // success.
            if (capsMapList.Count <= 0)
            {
                return true;
            }

            var serializedCaps = JsonUtils.SerializeObject(capsMapList);
            // The method returns whatever result the pipe client reports.
            return DriverServicePipeClient.Instance
                .NotifyPathCapsUpdated(serializedCaps);
        }

        private List<string> GetCapList()
        {
            List<string> capsMapList = new List<string>();

            // A null context collection also yields an empty list.
            var contexts = SandboxRegistry.Instance.Contexts;

            if (contexts != null)
            {
                foreach (var context in contexts)
                {
                    // Contexts still initializing are skipped, so their paths stay out until a
                    // later call.
                    if (!context.InitFinished)
                    {
                        continue;
                    }

                    if (context.PathPerms != null)
                    {
                        foreach (var p in context.PathPerms)
                        {
                            // Caps is cast to its integer value before formatting, so the entry
                            // carries a number rather than flag names.
                            var capsNum = ((int)p.Caps).ToString(StringTable.DecodeString(79994));
                            capsMapList.Add(p.Path.ToAbsolutePath() + "*" + capsNum);
                        }
                    }
                }
            }

            return capsMapList;
        }
    }
}
