/*
 * Process-wide singleton that supplies streams for files being sent to peers, so concurrent
 * requests for the same object share one temporary snapshot. AcquireFileStream first reuses an
 * entry already in the concurrent map, bumping its reference count. Failing that, it copies a
 * matching on-disk file to a temp snapshot through SnapshotFile and registers it with GetOrAdd. In
 * both cases it wraps the TransmitFile in a LANSyncTransmitFileStream. Snapshots that end up
 * unused are deleted in finally blocks.
 */
using Pri.LongPath;
using log4net;
using Downstream;
using SolsaTec.Common;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace SolsaTec.LANSync.Server
{
    /// <summary>
    /// <see cref="GetFileExecutor"/>的上下文
    /// </summary>
    public sealed class GetFileExecutorContext
    {
        private GetFileExecutorContext()
        {
            // Entries are keyed by RenleniaObject, so reuse depends on how that type defines
            // equality.
            NsObjToTransmitFileMap = new ConcurrentDictionary<RenleniaObject, TransmitFile>();
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(GetFileExecutorContext));

        /// <summary>
        /// 线程安全的renleniaObject到<see cref="TransmitFile"/>的映射
        /// </summary>
        public ConcurrentDictionary<RenleniaObject, TransmitFile> NsObjToTransmitFileMap { get; private set; }

        /// <summary>
        /// <see cref="GetFileExecutorContext"/>的单例
        /// </summary>
        public static GetFileExecutorContext Instance
        {
            get
            {
                return InstanceHolder.instance;
            }
        }

        /// <summary>
        /// 快照一个接受传输的文件
        /// </summary>
        /// <remarks>
        /// <para>如果发生IO异常则返回null</para>
        /// </remarks>
        public string SnapshotFile(string src)
        {
            var dst = UserDataPathHelper.GetNewTempFileName(new global::Pri.LongPath.FileInfo(src).Length);

            // The flag lets the finally block delete a partial or failed copy. That covers
            // exceptions caught here and any that propagate.
            var copied = false;
            try
            {
                global::Pri.LongPath.File.Copy(src, dst);
                copied = true;
                return dst;
            }
            catch (IOException ex)
            {
                // IO and access failures are logged and turned into a null result, which the
                // caller treats as "try the next candidate".
                Log.Warn(StringPool.GetString(62958) + src, ex);
                return null;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Warn(StringPool.GetString(62958) + src, ex);
                return null;
            }
            finally
            {
                if (!copied)
                {
                    IOUtils.DeleteFileQuietly(dst);
                }
            }
        }

        /// <summary>
        /// 获取一个可以传输的文件流
        /// </summary>
        /// <returns>可以传输的文件流/找不到返回null</returns>
        public LANSyncTransmitFileStream AcquireFileStream(List<SolsaTec.Common.RenleniaObject> noList)
        {
            // Becomes true once a returned stream takes ownership of the new snapshot. While
            // false, the finally block deletes whatever snapshot was made.
            var request = false;
            string snapshotFilePath = null;
            try
            {
                // 如果正好要发送一个正在发送的文本则复用它
                foreach (var nsObj in noList)
                {
                    Preconditions.CheckArgument(!nsObj.Dir, StringPool.GetString(63005));
                    if (NsObjToTransmitFileMap.TryGetValue(nsObj, out var tf))
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug(string.Format(StringPool.GetString(63086), nsObj.NsPath));
                        }
                        // The reference count is raised before wrapping so the new stream counts
                        // as another reader of the shared file.
                        tf.IncrRefCount();
                        request = true;
                        return new LANSyncTransmitFileStream(tf);
                    }
                }

                // 找到一样文件把它快照下来
                foreach (var nsObj in noList)
                {
                    var absPath = nsObj.NsPath.ToAbsolutePath();
                    // 任何onDiskFile和renleniaFile相同的情况之下都可以进行传输
                    // 对于不同的情况进行快照是危险的，因为快照很可能会发生错误，
                    // 在snapshot的过程中文件可能会随时被用户修改
                    if (!EvroTorPlaceholder.IsPlaceholder(absPath) &&
                        nsObj.IsSameWithOnDiskFile())
                    {
                        // A null result means the copy failed, and the loop moves on to the next
                        // candidate.
                        snapshotFilePath = SnapshotFile(absPath);

                        if (snapshotFilePath != null)
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug(string.Format(StringPool.GetString(63157), nsObj.NsPath));
                            }
                            var transmitFile = new TransmitFile(nsObj, snapshotFilePath);
                            // If another thread added this object first, its entry is shared and
                            // the finally block deletes this snapshot.
                            var shared = NsObjToTransmitFileMap.GetOrAdd(nsObj, transmitFile);
                            request = ReferenceEquals(shared, transmitFile);
                            if (!request)
                            {
                                // The winning entry gets one more reference for this reader, the
                                // same as the reuse path in the first loop.
                                shared.IncrRefCount();
                            }
                            return new LANSyncTransmitFileStream(shared);
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                // IO and access errors end the search with a log entry and a null result. Other
                // exceptions propagate after the finally block runs.
                Log.Warn(StringPool.GetString(63218), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Warn(StringPool.GetString(63218), ex);
            }
            finally
            {
                if (!request)
                {
                    IOUtils.DeleteFileQuietly(snapshotFilePath);
                }
            }
            // Reached when no candidate could be reused or snapshotted, including when the list is
            // empty.
            return null;
        }

        /// <summary>
        /// 内部类维持一个单例
        /// </summary>
        private class InstanceHolder
        {
            /// <summary>
            /// Nesting the field in a holder class delays construction until Instance is first
            /// read. The CLR's type initializer runs it only once, even across threads.
            /// </summary>
            internal static readonly GetFileExecutorContext instance = new GetFileExecutorContext();
        }
    }
}
