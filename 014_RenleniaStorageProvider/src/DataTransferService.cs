/*
 * Moves placeholder file data through the Windows Cloud Files API and keeps Explorer's progress
 * display in step with it. RetrieveData reads a placeholder range with repeated 4096-byte
 * CfExecute calls, and CopyStreamWithProgress streams a source into the placeholder in chunks
 * through TransferData while throttling progress reports. Every CfExecute and TransferData call
 * runs inside RWLock's write lock, keyed by the file path. Progress is reported two ways:
 * CfReportProviderProgress for the sync engine, and shell properties written by
 * SetFileSystemProperties, which ResetTransferProgress also uses to clear them. A failed CfExecute
 * throws OperationCanceledException, Win32Exception or ExternalException, while progress failures
 * are only logged.
 */
using SyvoNor.Interop.PropertySystem;
using SyvoNor.Utils;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using log4net;
using SyvoNor.Interop;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace Renlenia.StorageProvider
{
    using static CfApi;

    public partial class DataTransferService : CloudFileServiceBase
    {
        /// <summary>
        /// Success HRESULT; it is compared with results from CfExecute, CfReportProviderProgress,
        /// the property store and SHGetPropertyStoreFromParsingName.
        /// </summary>
        private const int S_OK = 0;

        /// <summary>
        /// Win32 code that, once converted from a failed HRESULT, is turned into
        /// OperationCanceledException instead of Win32Exception.
        /// </summary>
        private const int CanceledErrorCode = 398;

        /// <summary>
        /// Largest chunk, 131072 bytes, that CopyStreamWithProgress reads and transfers per
        /// iteration.
        /// </summary>
        private const int BufferSize = 128 * 1024;

        private static readonly ILog Log =
            LogManager.GetLogger(typeof(DataTransferService));

        #region Retrieve data (disk -> cloud)

        /// <summary>
        /// Pulls the range [offset, offset + length) in successive one-shot calls, so the result is
        /// only the side effect of the reads.
        /// </summary>
        public static void RetrieveData(string filePath,
                                        long connectKey,
                                        long transferKey,
                                        long offset,
                                        long length)
        {
            /// The offset and length are allowed to exceed the hydrated region of the disk but they must remain
            /// within the placeholder. If the application calls Read with a length that exceeds the placeholder
            /// file size, ReadFile will trigger another hydration request with the required length.
            /// The application must call CfExecute() to transfer the data. If the CfExecute() call ignores a
            /// range within the FETCH_DATA request, then ReadFile will trigger another hydration request to
            /// query the data in the remaining ranges.
            var end = offset + length;
            // Each pass asks for up to 4096 bytes at the current offset. For example, offset 0 and
            // length 10000 gives calls at 0, 4096 and 8192, and the loop then exits because 12288
            // is not below 10000.
            for ( ; offset < end;)
            {
                var content = RetrieveDataOneShot(
                    filePath, connectKey, transferKey, offset);
                // A zero-length result means nothing more was returned, so the loop stops early
                // rather than calling again at the same offset.
                if (content.Length == 0)
                {
                    break;
                }

                // The returned byte count, not the requested size, advances the offset, so short
                // reads are retried from where they stopped.
                offset += content.Length;
            }
        }

        /// <summary>
        /// Performs a single CfExecute RetrieveData into an unmanaged buffer and copies the
        /// ReturnedLength bytes into a new managed array. Errors are thrown, never returned.
        /// </summary>
        private static byte[] RetrieveDataOneShot(string filePath,
                                         long connectKey,
                                         long transferKey,
                                         long offset)
        {
            IntPtr ptr = IntPtr.Zero;
            // Fixed request size per call, independent of BufferSize.
            int bufferSize = 4096;
            try
            {
                // Unmanaged memory that CfExecute fills; it is released in the finally block
                // whether the call succeeds or throws.
                ptr = Marshal.AllocHGlobal(bufferSize);
                var opInfo =
                    new CF_OPERATION_INFO()
                    {
                        ConnectionKey = connectKey,
                        TransferKey = transferKey,
                        Type = CF_OPERATION_TYPE.RetrieveData
                    };

                // StructSize is filled after construction because Marshal.SizeOf measures the
                // marshaled layout of the finished struct.
                opInfo.StructSize = (uint)Marshal.SizeOf(opInfo);

                var opParams =
                    new CF_OPERATION_PARAMETERS()
                    {
                        Union =
                        new OPERATION_PARAMETERS_UNION()
                        {
                            RetrieveData = new RetrieveData()
                            {
                                Buffer = ptr,
                                Flags = CF_OPERATION_RETRIEVE_DATA_FLAGS.None,
                                Length = bufferSize,
                                Offset = offset,
                                ReturnedLength = 0
                            }
                        }
                    };

                opParams.ParamSize = (uint)Marshal.SizeOf(opParams);

                // Declared outside the lambda so the result assigned inside the locked callback
                // can be read after RunWithWriteLock.
                int hr = default;
                RWLock.RunWithWriteLock(filePath, () =>
                {
                    hr = CfApi.CfExecute(ref opInfo, ref opParams);
                });

                if (hr == S_OK)
                {
                    // Only ReturnedLength bytes are valid, which can be fewer than the 4096
                    // requested; a zero length yields an empty array, which ends the caller's
                    // loop.
                    var length = opParams.Union.RetrieveData.ReturnedLength;
                    var content = new byte[length];
                    Marshal.Copy(opParams.Union.RetrieveData.Buffer, content, 0, (int)length);
                    return content;
                }

                Log.Warn(HResultUtils.GetErrorMessageFromHResult(hr));
                // HRESULTs that map to a Win32 code become Win32Exception, or
                // OperationCanceledException for the cancel code. Any other HRESULT goes into
                // ExternalException, with the value formatted as eight hex digits.
                if (HResultUtils.TryConvertToWin32ErrorCode(hr, out var error))
                {
                    if (error == CanceledErrorCode)
                    {
                        throw new OperationCanceledException();
                    }

                    throw new Win32Exception(error);
                } else
                {
                    throw new ExternalException($"操作失败，HResult={hr:x8}", hr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        #endregion

        #region Transfer data (cloud -> disk)

        /// <summary>
        /// 将placeholder的状态从离线重置到正常
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="connectKey"></param>
        /// <param name="transferKey"></param>
        public static void RestartHydration(string filePath,
                                            long connectKey,
                                            long transferKey)
        {
            // Uses the same pattern as RetrieveDataOneShot with the RestartHydration operation,
            // which needs no buffer and only a flags field.
            var opInfo =
                new CF_OPERATION_INFO()
                {
                    ConnectionKey = connectKey,
                    TransferKey = transferKey,
                    Type = CF_OPERATION_TYPE.RestartHydration
                };

            opInfo.StructSize = (uint)Marshal.SizeOf(opInfo);

            var opParams =
                new CF_OPERATION_PARAMETERS()
                {
                    Union =
                    new OPERATION_PARAMETERS_UNION()
                    {
                        RestartHydration = new RestartHydration()
                        {
                            Flags = CF_OPERATION_RESTART_HYDRATION_FLAGS.None
                        }
                    }
                };

            opParams.ParamSize = (uint)Marshal.SizeOf(opParams);

            int hr = default;
            RWLock.RunWithWriteLock(filePath, () =>
            {
                hr = CfExecute(ref opInfo, ref opParams);
            });
            // Failures are logged and then mapped to exceptions with the same rules as
            // RetrieveDataOneShot.
            if (hr != S_OK)
            {
                Log.Warn(HResultUtils.GetErrorMessageFromHResult(hr));
                if (HResultUtils.TryConvertToWin32ErrorCode(hr, out var error))
                {
                    if (error == CanceledErrorCode)
                    {
                        throw new OperationCanceledException();
                    }

                    throw new Win32Exception(error);
                } else
                {
                    throw new ExternalException($"操作失败，HResult={hr:x8}", hr);
                }
            }
        }

        /// <summary>
        /// Copies srcStream to the placeholder in chunks, starting at file offset offset. Each
        /// chunk goes through TransferData under the file's write lock, and progress is reported at
        /// most about once a second plus once at the end.
        /// </summary>
        public static void CopyStreamWithProgress(Stream srcStream,
                                                  long offset,
                                                  long fileSize,
                                                  string targetFile,
                                                  long connectionKey,
                                                  long transferKey,
                                                  CancellationToken token)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug($"拷贝流位置={offset}字节, 文件大小={fileSize}字节, 连接码={connectionKey}, 传输码={transferKey}, 文件={targetFile}");
            }

            // The buffer is the smaller of fileSize and 128 KiB. A 50000-byte file gets a
            // 50000-byte buffer, and a 1 MiB file gets 131072. A fileSize of zero gives an empty
            // buffer, so Read returns 0, the loop is skipped, and only the final report runs.
            var buffer = new byte[fileSize < BufferSize ?
                                      fileSize : BufferSize];
            long pos = offset;
            int bytesRead;
            var time = DateTime.UtcNow;
            while ((bytesRead =
                srcStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Cancellation is checked after each Read, so a chunk read once cancellation is
                // requested is not transferred. The final progress report still runs.
                if (token.IsCancellationRequested)
                {
                    break;
                }

                // The lambda captures cur instead of bytesRead, because bytesRead is reassigned by
                // the loop condition.
                var cur = bytesRead;
                RWLock.RunWithWriteLock(targetFile, () =>
                {
                    TransferData(
                        connectionKey,
                        transferKey,
                        buffer.AsSpan().Slice(0, cur),
                        pos,
                        cur,
                        0,
                        token);
                    // pos advances inside the lock only after TransferData returns, so if
                    // TransferData throws, pos still marks the last chunk handed over.
                    pos += cur;
                });

                var now = DateTime.UtcNow;
                // Throttles reports: a report fires only when more than one second has passed
                // since the last one, and the timer then restarts.
                if (now.Subtract(time).TotalSeconds > 1)
                {
                    time = now;
                    ReportProgressToExplorer(targetFile, connectionKey, transferKey, fileSize, pos);
                }
            }

            // Always reports the final position; when pos has reached fileSize, this clears the
            // in-progress state.
            ReportProgressToExplorer(targetFile, connectionKey, transferKey, fileSize, pos);
        }

        /// <summary>
        /// Sends progress to the sync engine and writes it as shell properties. While position is
        /// below fileSize it shows a transfer, otherwise it sets the status to none. Errors are
        /// logged and never propagated.
        /// </summary>
        private static void ReportProgressToExplorer(
            string filePath,
            long connectionKey,
            long transferKey,
            long fileSize,
            long position)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug($"报告进度 连接码={connectionKey}, 传输码={transferKey}, 文件大小={fileSize}, 已完成度={position}, 文件={filePath}");
            }

            // For example, position 65536 of fileSize 200000 is in progress. Once position equals
            // or exceeds fileSize, CfReportProviderProgress is skipped.
            var showEffect = position < fileSize;
            if (showEffect)
            {
                var hr = CfApi.CfReportProviderProgress(
                           connectionKey,
                           transferKey,
                           fileSize,
                           position);
                if (hr != S_OK)
                {
                    Log.Info($"进度上报失败: {HResultUtils.GetErrorMessageFromHResult(hr)}");
                }
            }

            try
            {
                PropVariant progressValue = null;
                if (showEffect)
                {
                    // The progress property is a two-element Int64 vector of completed and total
                    // bytes, such as {65536, 200000}.
                    var numRanges = new long[]
                    {
                        position, fileSize
                    };
                    progressValue = new PropVariant();
                    ShellNativeMethods.InitPropVariantFromInt64Vector(
                        numRanges,
                        (uint)numRanges.Length,
                        progressValue);
                }

                // When the transfer is complete, progressValue stays null, so
                // SetFileSystemProperties writes only the STS_NONE status and leaves the progress
                // property unchanged.
                var transferStatus = showEffect ?
                    LogicalAdapter.SYNC_TRANSFER_STATUS.STS_TRANSFERRING :
                    LogicalAdapter.SYNC_TRANSFER_STATUS.STS_NONE;

                var statusValue = new PropVariant((object)(int)transferStatus);

                SetFileSystemProperties(filePath, progressValue, statusValue);
            }
            catch (Exception e)
            {
                Log.Warn($@"尝试设置文件系统进度属性失败: {filePath}", e);
            }
        }

        /// <summary>
        /// Clears Explorer's progress by writing a {0, 0} progress vector and STS_NONE status.
        /// Exceptions are logged, not thrown.
        /// </summary>
        public static void ResetTransferProgress(string fullPath)
        {
            /// Reset progress ui in case of error
            try
            {
                var numRanges = new long[2];
                var progressValue = new PropVariant();
                ShellNativeMethods.InitPropVariantFromInt64Vector(
                    numRanges,
                    (uint)numRanges.Length,
                    progressValue);

                var value = new PropVariant((object)(int)LogicalAdapter.SYNC_TRANSFER_STATUS.STS_NONE);

                SetFileSystemProperties(fullPath, progressValue, value);
            }
            catch (Exception e)
            {
                Log.Warn(@"尝试设置文件系统进度属性失败: " + fullPath, e);
            }
        }

        /// <summary>
        /// Opens the file's read-write property store with volatile properties only, writes
        /// whichever values are non-null, commits the changes, and then sends a shell update
        /// notification. The store is released in every path.
        /// </summary>
        private static void SetFileSystemProperties(string filePath, PropVariant progressValue, PropVariant statusValue)
        {
            /// Gets a special interface to modify the file system properties of the given file;
            /// For the list of supported Shell properties, please see:
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/dd561977#FileProperties
            int hr = ShellNativeMethods.SHGetPropertyStoreFromParsingName(
                           IOUtils.EnsureExtendedPrefixIfNeeded(filePath),
                           null,
                           ShellNativeMethods.GETPROPERTYSTOREFLAGS.GPS_READWRITE |
                           ShellNativeMethods.GETPROPERTYSTOREFLAGS.GPS_VOLATILEPROPERTIESONLY,
                           typeof(IPropertyStore).GUID,
                           out IPropertyStore store);
            try
            {
                // If the store cannot be opened, the method returns without setting anything. The
                // finally block still runs and releases the store only if it is non-null.
                if (hr != S_OK)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug($"设置文件系统属性失败: {filePath}, hr={hr}, {HResultUtils.GetErrorMessageFromHResult(hr)}");
                    }
                    return;
                }

                /// Set file system properties for a placeholder file
                if (progressValue != null)
                {
                    var progressKey = SyvoNor.Interop.PropertySystem.System.StorageProviderTransferProgress;
                    hr = store.SetValue(ref progressKey, progressValue);
                    // A failed SetValue is only logged, so the status value is still attempted and
                    // Commit still runs.
                    if (hr != S_OK)
                    {
                        Log.Info($@"设置传输状态文件系统属性失败: {HResultUtils.GetErrorMessageFromHResult(hr)}");
                    }
                }

                if (statusValue != null)
                {
                    var statusKey = SyvoNor.Interop.PropertySystem.System.SyncTransferStatus;
                    hr = store.SetValue(ref statusKey, statusValue);
                    if (hr != S_OK)
                    {
                        Log.Info(@"设置【同步传输】文件系统属性失败: " +
                            HResultUtils.GetErrorMessageFromHResult(hr));
                    }
                }

                /// It is required to commit the changes
                store.Commit();

                /// Notify shell to update itself to reflect the changes done to the file.
                var pathPtr = Marshal.StringToHGlobalUni(filePath);
                // SHChangeNotify receives the path without the extended prefix, as an unmanaged
                // UTF-16 string that is freed right after the call.
                try
                {
                    ShellNativeMethods.SHChangeNotify(
                        (uint)ShellNativeMethods.NotificationEvents.SHCNE_UPDATEITEM,
                        (uint)ShellNativeMethods.NotificationFlags.SHCNF_PATHW,
                        pathPtr,
                        IntPtr.Zero);
                }
                finally
                {
                    Marshal.FreeHGlobal(pathPtr);
                }
            }
            finally
            {
                if (store != null)
                {
                    // Releases the COM reference obtained from SHGetPropertyStoreFromParsingName;
                    // the returned count is discarded.
                    var _ = Marshal.ReleaseComObject(store);
                }
            }
        }

        #endregion
    }
}
