/*
 * Serves files to LAN peers from temporary snapshot copies, shared through one process-wide map
 * keyed by object. AcquireFileStream first reuses a snapshot already registered for any of the
 * candidate objects. Failing that, it copies the first candidate that is a real on-disk file
 * matching the object, registers the copy, and returns a stream over the shared TransmitFile. Each
 * stream handed out for an existing entry raises its reference count, and a temporary copy that
 * ends up unregistered is deleted.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Helpers;
using Pri.LongPath;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SyvoNor.Utils;
using File = Pri.LongPath.File;

namespace SolsaTec.LANSync.Server
{
    public sealed class GetFileExecutorContext
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(GetFileExecutorContext));

        public ConcurrentDictionary<RenleniaObject, TransmitFile> NsObjToTransmitFileMap { get; private set; }

        private GetFileExecutorContext()
        {
            NsObjToTransmitFileMap = new ConcurrentDictionary<RenleniaObject, TransmitFile>();
        }

        /// <summary>
        /// Lazy singleton: the nested holder's static field is created on first access to Instance.
        /// </summary>
        public static GetFileExecutorContext Instance
        {
            get
            {
                return InstanceHolder.Instance3;
            }
        }

        /// <summary>
        /// Copies src to a new temp name chosen using the source length. On an IO or permission
        /// failure it logs and returns null. The finally block deletes the partial copy whenever
        /// the copy did not complete, including for other exception types.
        /// </summary>
        public string SnapshotFile(string src)
        {
            string dst = UserDataPathHelper.GetNewTempFileName(new FileInfo(src).Length);
            bool succ = false;
            try
            {
                File.Copy(src, dst);
                succ = true;
                return dst;
            }
            catch (System.IO.IOException ex)
            {
                LOG.Warn("Failed to snapshot file: " + src, ex);
                return null;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                LOG.Warn("Failed to snapshot file: " + src, ex);
                return null;
            }
            finally
            {
                if (!succ)
                    IOUtils.DeleteFileQuietly(dst);
            }
        }

        public LANSyncTransmitFileStream AcquireFileStream(List<RenleniaObject> noList)
        {
            bool transmitHold = false;
            string tempFilePath = null;
            try
            {
                // A candidate with a registered snapshot wins before any new copy is made. Setting
                // transmitHold keeps the finally block from deleting anything.
                foreach (RenleniaObject nsObj in noList)
                {
                    Preconditions.CheckArgument(!nsObj.Dir);
                    TransmitFile tf;
                    if (NsObjToTransmitFileMap.TryGetValue(nsObj, out tf))
                    {
                        if (LOG.IsDebugEnabled)
                        {
                            LOG.Debug(string.Format("Found snapshot for file: {0}, reuse it.",
                                nsObj.NsPath));
                        }
                        tf.IncrRefCount();
                        transmitHold = true;
                        return new LANSyncTransmitFileStream(tf);
                    }
                }

                foreach (RenleniaObject nsObj in noList)
                {
                    string localPath = nsObj.NsPath.ToAbsolutePath();
                    // Skips placeholders and objects that IsSameWithOnDiskFile reports as
                    // differing from the file on disk, so a snapshot is only taken of content that
                    // matches the requested object.
                    if (EvroTorPlaceholder.IsPlaceholder(localPath))
                        continue;
                    if (!nsObj.IsSameWithOnDiskFile())
                        continue;
                    tempFilePath = SnapshotFile(localPath);
                    if (tempFilePath != null)
                    {
                        if (LOG.IsDebugEnabled)
                        {
                            LOG.Debug(string.Format("Didn't find snapshot for file: {0}," +
                                "we've make one: {1}.", nsObj.NsPath, tempFilePath));
                        }

                        TransmitFile tf = new TransmitFile(nsObj, tempFilePath);
                        // If another thread added a snapshot for the same object first, that shared
                        // snapshot is served instead and the finally block deletes this temp path.
                        TransmitFile shared = NsObjToTransmitFileMap.GetOrAdd(nsObj, tf);
                        // transmitHold is true only when this call's snapshot was inserted, which
                        // keeps its temp file; otherwise the existing entry gains a reference for
                        // the new stream.
                        transmitHold = shared == tf;
                        if (!transmitHold)
                            shared.IncrRefCount();
                        return new LANSyncTransmitFileStream(shared);
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                LOG.Warn("Failed to acquire file steram.", ex);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                LOG.Warn("Failed to acquire file steram.", ex);
            }
            finally
            {
                if (!transmitHold)
                    IOUtils.DeleteFileQuietly(tempFilePath);
            }
            // Null means no snapshot could be reused or made, either because no candidate
            // qualified or because an IO or permission error was logged.
            return null;
        }

        private class InstanceHolder
        {
            internal static readonly GetFileExecutorContext Instance3 = new GetFileExecutorContext();
        }
    }
}
