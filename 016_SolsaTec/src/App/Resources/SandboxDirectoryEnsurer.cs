/*
 * Creates missing ancestor directories for a sandbox path, both remotely and in the local object
 * store, and supplies a syncer that wraps transfer streams with a progress callback. Directory
 * creation recurses upward before creating anything, so parents are made before children. The walk
 * stops at the root, at a path without read-write capability, or at a path already recorded
 * locally.
 */
using System;
using System.IO;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Shared;

namespace App.Resources
{
    internal class SandboxDirectoryEnsurer
    {

        private static log4net.ILog logger = log4net.LogManager
                .GetLogger(typeof(SandboxDirectoryEnsurer));

        public static void EnsureParentDirectories(RenleniaPath name)
        {
            EnsureDirectory(SandboxRegistry.Instance.GetContext(name.Sandbox), name.GetParent());
        }

        private static void EnsureDirectory(NSSandboxContext sandboxContext, RenleniaPath path)
        {
            if (path.IsRoot)
            {
                return;
            }
            // A path without read-write capability ends the walk, so its ancestors are not checked
            // either.
            if (!SandboxACL.HasReadWriteCap(sandboxContext.GetPathCaps(path)))
            {
                return;
            }
            if (RenleniaObjectDAO.GetObject(path) == null)
            {
                EnsureDirectory(sandboxContext, path.GetParent());
                logger.Info("Create DIR path:" + path + " while ReadWriteCap");
                UpdateMetaDataResult result = AccountApi.CreateRemoteDirectory(path);
                // The local record is built from the path and version that the server returns, not
                // from the requested path.
                AccountApi.SaveObject(RenleniaObject.Builder.DirectoryBuilder(result.path, result.version).Build());
            }
        }
    }

    internal class ProgressReportingFilter : LocalFileSyncer
    {
        private readonly Action<long> progressCallback;

        internal ProgressReportingFilter(Action<long> progressCallback)
        {
            this.progressCallback = progressCallback;
        }

        /// <summary>
        /// The transfer wrapper is applied first, and ProgressReportingStream then wraps its result
        /// together with the callback.
        /// </summary>
        protected override Stream WrapStream(RenleniaPath path, Stream stream)
        {
            return new
                    ProgressReportingStream(AccountApi.WrapTransferStream(stream),
                    this.progressCallback);
        }
    }
}
