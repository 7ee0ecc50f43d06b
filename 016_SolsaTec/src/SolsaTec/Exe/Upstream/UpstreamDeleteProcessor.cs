/*
 * Carries out an upstream delete. A lock on the path is first released, but only if this machine
 * holds it: the server-side lock is cleared before the local one, and a lock held elsewhere aborts
 * with IOException. The object is then deleted on the server and only afterwards removed from the
 * local database, so a failed server delete keeps the local record.
 */
using SolsaTec.Properties;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SolsaTec.DAO;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.Context;
using SolsaTec.Interceptor;
using SyvoNor.Utils;
using SolsaTec.Extensions;
using log4net;

namespace SolsaTec.Exe.Upstream
{
    class UpstreamDeleteProcessor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UpstreamDeleteProcessor));
        public virtual void Process(RenleniaObject renleniaObject)
        {
            var toDeletePath = renleniaObject.Path;
            if (log.IsDebugEnabled)
            {
                log.Debug("Process upstream delete command on " + toDeletePath);
            }

            // A path whose sandbox has no context fails here, before anything is changed.
            NSSandboxContext ctx = NSSandboxContainer.Instance.GetOrThrow(toDeletePath.Sandbox);
            LockInfo lockInfo = ctx.GetLockInfo(toDeletePath);
            if (lockInfo != null)
            {
                if (!lockInfo.IsLockedByThisMachine())
                {
                    throw new IOException("file is being locked, " + lockInfo);
                }

                // false clears the lock on the server; the local unlock follows only after that
                // call returns.
                RenleniaRequestHelper.UpdateFileLock(toDeletePath, false);
                ctx.Unlock(toDeletePath);
            }

            RenleniaRequestHelper.DeleteObject(renleniaObject);

            // Clean localDB after deletion is success
            RenleniaRequestHelper.DeleteFromLocalDB(renleniaObject);
        }
    }
}
