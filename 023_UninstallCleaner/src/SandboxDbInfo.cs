/*
 * Groups a sandbox with its table name pair and remote wipe key in one settable object.
 */
using SolsaTec.Common;
using SolsaTec.DAO;
using System;

namespace UninstallCleaner
{
    class SandboxDbInfo
    {
        public NSSandboxDAO.TableNamePair TableNamePair { set; get; }
        public String RemoteWipeKey { set; get; }
        public NSSandbox Sandbox { set; get; }

    }
}
