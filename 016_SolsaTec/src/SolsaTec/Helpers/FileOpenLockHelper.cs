/*
 * Responds to a file being opened inside an initialized sandbox context by writing a string into
 * one of the file's alternate data streams. The write happens only when the path has read-write
 * caps and no lock is recorded for it. It runs on a thread-pool thread and puts the last write
 * time back afterwards.
 */
using App.Resources;
using log4net;
using System;
using System.Threading;
using SolsaTec.Common;
using SolsaTec.Shared;
using SolsaTec.Context;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.Helpers
{
    public static class FileOpenLockHelper
    {
        public const string LockTriggerAdsName = ":Lock";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(FileOpenLockHelper));

        /// <summary>
        /// Returns quietly for a missing file, an unknown or uninitialized context, no read-write
        /// caps, or an existing lock.
        /// </summary>
        public static void NotifyFileBeingOpened(string filePath)
        {
            if (!File.Exists(filePath))
                return;
            var sandboxCtx = SandboxRegistry.Instance.FindContextByPath(filePath);
            if (sandboxCtx == null || !sandboxCtx.InitFinished)
                return;
            var renleniaPath = RenleniaPath.FromAbsolutePath(sandboxCtx.Name, filePath);
            var caps = sandboxCtx.GetPathCaps(renleniaPath);
            if (!SandboxACL.HasReadWriteCap(caps))
            {
                return;
            }
            //already locked
            if (sandboxCtx.GetLockInfo(renleniaPath) != null)
                return;
            // Queued so the caller is not blocked by the NTFS write.
            ThreadPool.QueueUserWorkItem(x => ChangeLastWriteTimeWithoutChangingAdsData(filePath));
        }

        private static void ChangeLastWriteTimeWithoutChangingAdsData(string filePath)
        {
            Preconditions.CheckArgument(!String.IsNullOrEmpty(filePath));
            try
            {
                if (!File.Exists(filePath))
                    return;
                // Captured before the stream write and restored after it, so the visible
                // modification time stays unchanged.
                DateTime lastWriteTime = File.GetLastWriteTime(filePath);

                Boolean succeed = NTFSUtils.WriteAdsString(filePath, StringTable.DecodeString(62053), StringTable.DecodeString(62064));
                if (!succeed)
                {
                    LOG.Warn(StringTable.DecodeString(62073) + filePath + StringTable.DecodeString(62154));
                }
                File.SetLastWriteTime(filePath, lastWriteTime);

                
            }
            catch (Exception ex)
            {
                LOG.Warn(StringTable.DecodeString(62073) + filePath, ex);
            }
        }
    }
}
