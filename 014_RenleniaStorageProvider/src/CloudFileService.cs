/*
 * Wraps the Windows Cloud Files placeholder API and the shell property store in static helpers
 * that create, convert, revert, hydrate, dehydrate, pin and query placeholder files and
 * directories. Conversion, reversion, dehydration, metadata, pin and in-sync changes run inside
 * RWLock.RunWithWriteLock keyed by the path and open the item through CloudFileSafeFileHandle,
 * while the state and info queries take RWLock.RunWithReadLock. Native calls report an HRESULT
 * where any nonzero value is a failure, which each method turns into a log entry plus either an
 * IOException or a false return. File identities are 64-bit ids serialized with BitConverter and
 * copied into unmanaged memory that a finally block frees; GetPlaceholderFileId reads them back
 * from the placeholder's basic info. The pin and in-sync setters compare against the current state
 * first and skip the native call when nothing would change, unless forced.
 */
using log4net;
using Renlenia.StorageProvider.Models;
using SyvoNor.Interop;
using SyvoNor.Interop.PropertySystem;
using SyvoNor.Utils;
using System;
using System.IO;
using System.Runtime.InteropServices;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;
using SystemProperties = SyvoNor.Interop.PropertySystem.System;
using Windows.Storage.Provider;

namespace Renlenia.StorageProvider
{
    /// <summary>
    /// Every member except the empty constructor is static, so callers use these helpers without
    /// creating an instance.
    /// </summary>
    public class CloudFileService : CloudFileServiceBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CloudFileService));

        public const Int32 FILE_ATTRIBUTE_PINNED = 0x00080000;

        public const Int32 FILE_ATTRIBUTE_UNPINNED = 0x00100000;

        /// <summary>
        /// The generic failure HRESULT, stored as the status value when SetSyncError or
        /// SetSyncWarning raises the flag.
        /// </summary>
        private const Int32 E_FAIL = unchecked((Int32)0x80004005);

        public CloudFileService()
        {

        }

        /// <summary>
        /// Pass-through to CfExecute that returns its HRESULT unchanged; both structures go by ref
        /// so the native call reads the caller's values in place.
        /// </summary>
        public static int CloudFileExecute(ref CfApi.CF_OPERATION_INFO opInfo, ref CfApi.CF_OPERATION_PARAMETERS opParams)
        {
            return CfApi.CfExecute(ref opInfo, ref opParams);
        }

        /// <summary>
        /// Creates one placeholder marked in sync whose identity is fileId, and throws IOException
        /// when the native call fails; for directories the size is forced to 0 and populateOnDemand
        /// decides whether children are fetched on demand.
        /// </summary>
        public static void Create(string fullPath, bool isDir, DateTime mtime, DateTime ctime, long size, long fileId, bool populateOnDemand)
        {
            uint entriesProcessed = 0;
            // The parent directory is the base path handed to CfCreatePlaceholders, and fileName
            // is relative to it; for example C:\Root\a\b.txt gives base C:\Root\a and name b.txt.
            var syncRoot = Path.GetDirectoryName(fullPath);
            var fileName = Path.GetFileName(fullPath);
            // ctime becomes the creation time and mtime fills the change, access and write times;
            // ToFileTime converts each DateTime to Windows file-time ticks.
            var fsMetaData = new CfApi.CF_FS_METADATA
            {
                FileSize = size,
                BasicInfo = new()
                {
                    CreationTime = ctime.ToFileTime(),
                    ChangeTime = mtime.ToFileTime(),
                    LastAccessTime = mtime.ToFileTime(),
                    LastWriteTime = mtime.ToFileTime(),
                    FileAttributes = (UInt32)FileAttributes.Normal,
                }
            };
            // BitConverter.GetBytes on a long always yields 8 bytes in machine byte order, and
            // Marshal.SizeOf(byte) is 1, so the identity length here is always 8.
            var fileIdBuffer = BitConverter.GetBytes(fileId);
            var fileIdBufferSize = Marshal.SizeOf(typeof(byte)) * fileIdBuffer.Length;
            Preconditions.CheckState(fileIdBufferSize <= 8 * 65, "CF_CREATE_FLAGS.DISABLE_ON_DEMAND_POPULATION only support file identity size lower or equal than 8 * 65"); // 来自Windows官方文档的限制，意思是无论哪种模式，都不能超过520B
            // The native call reads the identity through a pointer, so the bytes are copied into
            // unmanaged memory; the finally block frees it on both the success and the throw path.
            var idPtr = Marshal.AllocHGlobal(fileIdBufferSize);
            try
            {
                Marshal.Copy(fileIdBuffer, 0, idPtr, fileIdBuffer.Length);
                var placeholderInfo = new CfApi.CF_PLACEHOLDER_CREATE_INFO
                {
                    RelativeFileName = fileName,
                    FileIdentity = idPtr,
                    FileIdentityLength = fileIdBufferSize,
                    Flags = CfApi.CF_PLACEHOLDER_CREATE_FLAGS.MarkInSync,
                    FsMetadata = fsMetaData,
                    Result = 0,
                    CreateUsn = 0
                };
                // Only directories take this branch, so files keep the Normal attribute and the
                // caller's size.
                if (isDir)
                {
                    if (!populateOnDemand)
                    {
                        // Without on-demand population the platform does not request the
                        // directory's children from the provider later.
                        placeholderInfo.Flags |= CfApi.CF_PLACEHOLDER_CREATE_FLAGS.DisableOnDemandPopulation;
                    }
                    // Directory placeholders carry no size, so any size passed in is ignored and
                    // the Directory bit is added on top of Normal.
                    placeholderInfo.FsMetadata.FileSize = 0;
                    placeholderInfo.FsMetadata.BasicInfo.FileAttributes |= (UInt32)FileAttributes.Directory;
                }
                CfApi.CF_PLACEHOLDER_CREATE_INFO[] placeholderCreateInfos =
                [
                    placeholderInfo
                ];

                // Checked first so the interpolated message is only built when debug logging is
                // enabled; the other IsDebugEnabled guards in this class do the same.
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"[IsDir]{isDir} [populateOnDemand]{populateOnDemand} [CloudFileName]{fullPath} [IdentityLength]{fileIdBuffer.Length}");
                }
                // The base path gets the extended-length prefix where needed so long paths still
                // resolve; entriesProcessed is filled by the call but only the HRESULT decides
                // success.
                var result = CfApi.CfCreatePlaceholders(
                    IOUtils.EnsureExtendedPrefixIfNeeded(syncRoot),
                    placeholderCreateInfos,
                    (uint)placeholderCreateInfos.Length, //传进来的是 1
                    CfApi.CF_CREATE_FLAGS.None,
                    ref entriesProcessed);
                // Any nonzero HRESULT is logged and raised as IOException, and the identity buffer
                // is still freed by the finally block.
                if (result != 0)
                {
                    var msg = $"CloudFileService.Create() failed to create placeholder [path]{fullPath} [HRESULT]{HResultUtils.GetErrorMessageFromHResult(result)}"; // Win32 Error codes: https://learn.microsoft.com/en-us/windows/win32/debug/system-error-codes--0-499-
                    logger.Warn(msg);
                    throw new IOException(msg);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(idPtr);
            }
        }

        /// <summary>
        /// Same steps as Create, but the values come from createInfo and Supersede is added, so an
        /// existing item at that name is replaced; there is no directory branch, so the result is
        /// always a regular file with the given size.
        /// </summary>
        public static void CreateFile(CloudFilePlaceholderCreateInfo createInfo)
        {
            uint entriesProcessed = 0;
            var syncRoot = Path.GetDirectoryName(createInfo.FullPath);
            var fileName = Path.GetFileName(createInfo.FullPath);
            var fsMetaData = new CfApi.CF_FS_METADATA
            {
                FileSize = createInfo.Size,
                BasicInfo = new()
                {
                    CreationTime = createInfo.CTime.ToFileTime(),
                    ChangeTime = createInfo.MTime.ToFileTime(),
                    LastAccessTime = createInfo.MTime.ToFileTime(),
                    LastWriteTime = createInfo.MTime.ToFileTime(),
                    FileAttributes = (UInt32)FileAttributes.Normal,
                }
            };
            var fileIdBuffer = BitConverter.GetBytes(createInfo.FileId);
            var fileIdBufferSize = Marshal.SizeOf(typeof(byte)) * fileIdBuffer.Length;
            Preconditions.CheckState(fileIdBufferSize <= 8 * 65, "CF_CREATE_FLAGS.DISABLE_ON_DEMAND_POPULATION only support file identity size lower or equal than 8 * 65"); // 来自Windows官方文档的限制，意思是无论哪种模式，都不能超过520B
            var idPtr = Marshal.AllocHGlobal(fileIdBufferSize);
            try
            {
                Marshal.Copy(fileIdBuffer, 0, idPtr, fileIdBuffer.Length);
                var placeholderInfo = new CfApi.CF_PLACEHOLDER_CREATE_INFO
                {
                    RelativeFileName = fileName,
                    FileIdentity = idPtr,
                    FileIdentityLength = fileIdBufferSize,
                    Flags = CfApi.CF_PLACEHOLDER_CREATE_FLAGS.MarkInSync | CfApi.CF_PLACEHOLDER_CREATE_FLAGS.Supersede,
                    FsMetadata = fsMetaData,
                    Result = 0,
                    CreateUsn = 0
                };
                CfApi.CF_PLACEHOLDER_CREATE_INFO[] placeholderCreateInfos =
                [
                    placeholderInfo
                ];

                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"[CloudFileName]{createInfo.FullPath}");
                }
                var result = CfApi.CfCreatePlaceholders(
                    IOUtils.EnsureExtendedPrefixIfNeeded(syncRoot),
                    placeholderCreateInfos,
                    (uint)placeholderCreateInfos.Length, //传进来的是 1
                    CfApi.CF_CREATE_FLAGS.None,
                    ref entriesProcessed);
                if (result != 0)
                {
                    var msg = $"CloudFileService.Create() failed to create placeholder [path]{createInfo.FullPath} [HRESULT]{HResultUtils.GetErrorMessageFromHResult(result)}"; // Win32 Error codes: https://learn.microsoft.com/en-us/windows/win32/debug/system-error-codes--0-499-
                    logger.Warn(msg);
                    throw new IOException(msg);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(idPtr);
            }
        }

        /// <summary>
        /// Rewrites a placeholder's metadata while holding the path's write lock and an open handle
        /// that shares nothing; updateFlag defaults to MarkInSync, and fsMetaData is a struct copy,
        /// so the ref passed to the native call never changes the caller's value.
        /// </summary>
        public static void UpdatePlaceholderInfo(string fullPath, CfApi.CF_FS_METADATA fsMetaData, CfApi.CF_UPDATE_FLAGS updateFlag = CfApi.CF_UPDATE_FLAGS.MarkInSync)
        {
            RWLock.RunWithWriteLock(fullPath, () =>
            {
                using var handle = new CloudFileSafeFileHandle(fullPath, FileShare.None);
                // An invalid handle means the open failed; the Win32 error is read right away so
                // later calls cannot overwrite it before it is logged.
                if (handle.IsInvalid)
                {
                    var msg = $"Update Placeholder Status Failed [Win32ErrorCode]{Marshal.GetLastWin32Error()} [path]{fullPath}";
                    logger.Warn(msg);
                    throw new IOException(msg);
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"[path]{fullPath} [updateFlag]{updateFlag}");
                }
                // No identity is passed to the update call, so the stored identity is kept. The
                // updated USN returned by the call is not used.
                long updatedUsn = 0;
                var result = CfApi.CfUpdatePlaceholder(
                    handle.GetWin32Handle(),
                    ref fsMetaData,
                    IntPtr.Zero,
                    0,
                    null, 0, updateFlag,
                    ref updatedUsn,
                    0);
                // A failed update is raised as IOException from inside the lambda, so it leaves
                // RunWithWriteLock and reaches the caller.
                if (result != 0)
                {
                    var msg = $"更新占位符元数据失败: {HResultUtils.GetErrorMessageFromHResult(result)}";
                    logger.Warn(msg);
                    throw new IOException(msg);
                }
            });
        }

        /// <summary>
        /// 等待占位文件下载完成
        /// </summary>
        public static bool HydratePlaceholder(string fullPath, out string errMsg)
        {
            // errMsg is filled only when the hydrate call itself fails; a blank path or a failed
            // open returns false with errMsg left empty, so callers must not rely on it for every
            // false.
            errMsg = string.Empty;
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return false;
            }

            using CloudFileSafeFileHandle handle = new(fullPath, FileShare.None);
            if (handle.IsInvalid)
            {
                logger.Warn($"等待Placeholder下载返回结果，打开Placeholder失败 [Win32Result]{Marshal.GetLastWin32Error()} [path]{fullPath}");
                return false;
            }
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"等待Placeholder下载返回结果 [path]{fullPath}");
            }
            // Offset 0 with length Int64.MaxValue asks for the whole file, and the call returns
            // only when hydration has finished or failed.
            int hResult = CfApi.CfHydratePlaceholder(handle.GetWin32Handle(), 0, Int64.MaxValue, CfApi.CF_HYDRATE_FLAGS.None, 0);
            if (hResult != 0)
            {
                errMsg = $"Failed to hydrate placeholder when sync file download and opening, [path]{fullPath} {HResultUtils.GetErrorMessageFromHResult(hResult)}";
                logger.Warn(errMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Frees a placeholder's local data under the write lock; it returns false for a blank
        /// path, a failed open or a nonzero HRESULT, and never throws for those cases.
        /// </summary>
        public static bool DehydratePlaceholder(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return false;
            }
            return RWLock.RunWithWriteLock(fullPath, () =>
            {
                // Windows 11 24H2 or later opens the file with FileShare.None; older systems open
                // it through the Cloud Files exclusive open flag instead.
                using var handle = BasicUtils.IsWin11_24H2_OrGreater ? new CloudFileSafeFileHandle(fullPath, FileShare.None) : new CloudFileSafeFileHandle(fullPath, CfApi.CF_OPEN_FILE_FLAGS.Exclusive);
                if (handle.IsInvalid)
                {
                    logger.Warn($"Dehydrate placeholder failed to open target file [Win32ErrorCode]{Marshal.GetLastWin32Error()} [Path]{fullPath}");
                    return false;
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"正在转化为smartPlaceholder [path]{fullPath}");
                }

                // The range 0 to Int64.MaxValue dehydrates the whole file rather than a part of
                // it.
                int result = CfApi.CfDehydratePlaceholder(handle.GetWin32Handle(), 0, Int64.MaxValue, CfApi.CF_DEHYDRATE_FLAGS.None, 0);
                if (result != 0)
                {
                    logger.Warn($"转化为smartPlaceholder失败 [path]{fullPath} [msg]{HResultUtils.GetErrorMessageFromHResult(result)}");
                    return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Reads the placeholder state without opening the file: FindFirstFileEx looks up the exact
        /// path by name, and CfGetPlaceholderStateFromFindData derives the state from the returned
        /// find data.
        /// </summary>
        public static CfApi.CF_PLACEHOLDER_STATE GetPlaceholderState(string fullPath)
        {
            return RWLock.RunWithReadLock(fullPath, () =>
            {
                using var findData = Kernel32.FindFirstFileEx(IOUtils.EnsureExtendedPrefixIfNeeded(fullPath), FINDEX_INFO_LEVELS.Basic, out var win32FindData, FINDEX_SEARCH_OPS.NameMatch, IntPtr.Zero, 0);

                // A missing path makes the find handle invalid and is raised as IOException inside
                // the read lock.
                if (findData.IsInvalid)
                {
                    var msg = $"{fullPath}不存在 [Win32ErrorCode]{Marshal.GetLastWin32Error()}";
                    logger.Warn(msg);
                    throw new IOException(msg);
                }
                return CfApi.CfGetPlaceholderStateFromFindData(ref win32FindData);
            });
        }

        /// <summary>
        /// Maps true to InSync and false to NotInSync and forwards to the enum overload.
        /// </summary>
        public static bool TrySetInSyncState(string fullPath, bool inSync, bool force = false)
        {
            var inSyncState = inSync ? CfApi.CF_IN_SYNC_STATE.InSync : CfApi.CF_IN_SYNC_STATE.NotInSync;
            return TrySetInSyncState(fullPath, inSyncState, force);
        }

        /// <summary>
        /// Returns false either when the write failed or when the item already had the target
        /// state, so false does not always mean an error.
        /// </summary>
        public static bool TrySetInSyncState(string fullPath, CfApi.CF_IN_SYNC_STATE inSyncState, bool force)
        {
            try
            {
                // The state is compared only when File.Exists reports the path and force is off;
                // otherwise the state is always written, and an exception during the comparison is
                // only logged before the write goes ahead.
                if (File.Exists(fullPath) && !force)
                {
                    var placeholderState = GetPlaceholderState(fullPath);
                    // The InSync bit of the placeholder state is mapped onto the same two-value
                    // enum the caller passed, so the two can be compared directly.
                    var currStatus = placeholderState.HasFlag(CfApi.CF_PLACEHOLDER_STATE.InSync) ? CfApi.CF_IN_SYNC_STATE.InSync : CfApi.CF_IN_SYNC_STATE.NotInSync;
                    if (inSyncState == currStatus)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"更改同步状态: {fullPath} 当前状态{inSyncState}与目标状态相同, 忽略本次操作");
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"更改同步状态: {fullPath} 时出现异常", ex);
            }
            return RWLock.RunWithWriteLock(fullPath, () =>
            {
                using var handle = new CloudFileSafeFileHandle(fullPath, FileShare.None);
                if (handle.IsInvalid)
                {
                    logger.Warn($"CloudFileService.TrySetInSyncState() 无法打开目标  [path]{fullPath} [Win32ErrorCode]{Marshal.GetLastWin32Error()}");
                    return false;
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"[触发源: DehydratePlaceholder/TrySetInSyncState] 更新 [SyncState]{inSyncState} Placeholder同步状态 [Path]{fullPath}");
                }
                long usn = 0;
                // The usn value returned through ref is not read afterwards; only the HRESULT
                // decides the result.
                var result = CfApi.CfSetInSyncState(handle.GetWin32Handle(), inSyncState, CfApi.CF_SET_IN_SYNC_FLAGS.None, ref usn);
                if (result != 0)
                {
                    var msg = HResultUtils.GetErrorMessageFromHResult(result);
                    logger.Warn($"Failed to set InSyncFlag for {fullPath}, reason: {msg}");
                }
                return (result == 0);
            });
        }

        /// <summary>
        /// Makes the item a placeholder marked in sync (an existing cloud item counts as already
        /// converted), then pins it recursively as Unpinned when it is a sparse placeholder and as
        /// Excluded otherwise, and finally marks it in sync.
        /// </summary>
        public static void ExcludeItem(string fullPath)
        {
            try
            {
                // No fileId is passed, so a newly converted item gets the default id; all return
                // values below are ignored and any exception is logged at Info level rather than
                // raised.
                if (TryConvertToPlaceholder(fullPath, convertFlag: CfApi.CF_CONVERT_FLAGS.MarkInSync))
                {
                    if (CloudFileUtils.IsSparsePlaceholder(fullPath))
                    {
                        var ret0 = TrySetPinState(fullPath, CfApi.CF_PIN_STATE.Unpinned, CfApi.CF_SET_PIN_FLAGS.Recurse);
                    }
                    else
                    {
                        var ret0 = TrySetPinState(fullPath, CfApi.CF_PIN_STATE.Excluded, CfApi.CF_SET_PIN_FLAGS.Recurse);
                    }
                    var ret1 = TrySetInSyncState(fullPath, inSync: true);
                }
            }
            catch (Exception ex)
            {
                logger.Info($"设置对应文件的排除状态失败: {fullPath}", ex);
            }
        }

        /// <summary>
        /// Maps true to Pinned and false to Unpinned and always applies the change recursively.
        /// </summary>
        public static bool TrySetPinState(string fullPath, bool pin, bool force = false)
        {
            var pinState = pin ? CfApi.CF_PIN_STATE.Pinned : CfApi.CF_PIN_STATE.Unpinned;
            return TrySetPinState(fullPath, pinState, CfApi.CF_SET_PIN_FLAGS.Recurse, force);
        }

        /// <summary>
        /// 设置文件的pin状态
        /// </summary>
        /// <returns>true - 真正设置了真实的pin状态 false - 没有设置pinState，文件状态没改变，或出现异常</returns>
        public static bool TrySetPinState(string fullPath, CfApi.CF_PIN_STATE pinState, CfApi.CF_SET_PIN_FLAGS setFlag = CfApi.CF_SET_PIN_FLAGS.Recurse, bool force = false)
        {
            try
            {
                // The pre-check reads the pin state through GetPlaceholderBasicInfo, which throws
                // for an item it cannot open or query; that exception lands in the catch below, so
                // without force such a path returns false without any attempt to set the state.
                if (!force)
                {
                    var basicInfo = GetPlaceholderBasicInfo(fullPath);
                    if (basicInfo.PinState == pinState)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"[path]{fullPath} 当前pin状态与目标状态相同，忽略本次pin状态更改请求 [pinState]{pinState}");
                        }
                        return false;
                    }
                }
                // The comparison above ran under the read lock and this write takes the write lock
                // separately, so the read and the write are two steps rather than one locked step.
                return RWLock.RunWithWriteLock(fullPath, () =>
                {
                    using var handle = new CloudFileSafeFileHandle(fullPath, FileShare.None);
                    if (handle.IsInvalid)
                    {
                        logger.Warn($"CloudFileService.SetPinState error [path]{fullPath} [pinState]{pinState}");
                        return false;
                    }
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"[Path]{fullPath} 尝试更改Pin状态 [pinState]{pinState}");
                    }
                    // With Recurse on a directory the pin state is applied to its children as
                    // well; None limits the change to this item.
                    var hr = CfApi.CfSetPinState(handle.GetWin32Handle(), pinState, setFlag, 0);
                    if (hr != 0)
                    {
                        var msg = HResultUtils.GetErrorMessageFromHResult(hr);
                        logger.Warn($"[path]{fullPath} 更改Pin状态失败 [reason]{msg}");
                    }
                    return (hr == 0);
                });
            }
            catch (Exception ex)
            {
                logger.Warn($"[path]{fullPath} CloudFileService.SetPinState() error [pinState]{pinState} [pinFlag]{setFlag}", ex);
                return false;
            }
        }

        /// <summary>
        /// Serializes fileId into 8 bytes and discards the HRESULT; use the other public overload
        /// when the failure code is needed.
        /// </summary>
        public static bool TryConvertToPlaceholder(string fullPath, long fileId = 0, CfApi.CF_CONVERT_FLAGS convertFlag = CfApi.CF_CONVERT_FLAGS.MarkInSync)
        {
            byte[] idByte = BitConverter.GetBytes(fileId);
            return TryConvertToPlaceholder(fullPath, idByte, convertFlag, out var _);
        }

        public static bool TryConvertToPlaceholder(string fullPath, out int hResult, long fileId = 0, CfApi.CF_CONVERT_FLAGS convertFlag = CfApi.CF_CONVERT_FLAGS.MarkInSync)
        {
            byte[] idByte = BitConverter.GetBytes(fileId);
            return TryConvertToPlaceholder(fullPath, idByte, convertFlag, out hResult);
        }

        /// <summary>
        /// Returns false when the path does not exist and true without any native call when it is
        /// already a cloud item, in which case providerIdBuf is not applied and hResult stays 0.
        /// </summary>
        private static bool TryConvertToPlaceholder(string fullPath, byte[] providerIdBuf, CfApi.CF_CONVERT_FLAGS convertFlag, out int hResult)
        {
            hResult = 0;
            if (!IOUtils.Exists(fullPath))
            {
                return false;
            }
            if (CloudFileUtils.IsCloudFileItem(fullPath))
            {
                return true;
            }
            var attribute = File.GetAttributes(fullPath);
            var isDir = attribute.HasFlag(FileAttributes.Directory);
            // These two flag checks throw InvalidOperationException before any lock is taken, and
            // nothing in this method catches it.
            if (!isDir && convertFlag.HasFlag(CfApi.CF_CONVERT_FLAGS.EnableOnDemandPopulation))
            {
                throw new InvalidOperationException("EnableOnDemandPopulation can only be enabled on directories.");
            }

            if (isDir && convertFlag.HasFlag(CfApi.CF_CONVERT_FLAGS.Dehydrate))
            {
                throw new InvalidOperationException("Dehidration operation is not allow when the object is a directory!");
            }

            (var result, var convertHResult) = RWLock.RunWithWriteLock(fullPath, () =>
            {
                // An out parameter cannot be assigned inside a lambda, so the lambda returns the
                // success flag and the HRESULT as a tuple that is copied to hResult afterwards.
                int hResult = 0;
                // A conversion that also dehydrates opens the file with the Cloud Files exclusive
                // flag; any other conversion uses a FileShare.None open.
                using (var handle = convertFlag.HasFlag(CfApi.CF_CONVERT_FLAGS.Dehydrate) ? new CloudFileSafeFileHandle(fullPath, CfApi.CF_OPEN_FILE_FLAGS.Exclusive) : new CloudFileSafeFileHandle(fullPath, FileShare.None))
                {
                    if (handle.IsInvalid)
                    {
                        logger.Warn($"[Path]{fullPath} convert to placeholder failed to open file [Win32Error]{Marshal.GetLastWin32Error()}");
                        // A failed open returns (false, 0), so a false result with hResult 0 means
                        // the file could not be opened, not that the conversion call failed.
                        return (false, hResult);
                    }
                    var idPtrLength = Marshal.SizeOf(typeof(byte)) * providerIdBuf.Length;
                    // The identity from either public overload is 8 bytes, well under the 520-byte
                    // limit checked here.
                    Preconditions.CheckState(idPtrLength <= 8 * 65, "CF_CREATE_FLAGS.DISABLE_ON_DEMAND_POPULATION only support file identity size lower or equal than 8 * 65");
                    var idPtr = Marshal.AllocHGlobal(idPtrLength);
                    try
                    {
                        Marshal.Copy(providerIdBuf, 0, idPtr, providerIdBuf.Length);
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"[Action] try convert to placeholder for {(isDir ? "Dir" : "File")} [path]{fullPath} [Flag]{convertFlag}");
                        }
                        long usn = 0;
                        hResult = CfApi.CfConvertToPlaceholder(handle.GetWin32Handle(), idPtr, (uint)idPtrLength, convertFlag, ref usn, 0);
                        if (hResult != 0)
                        {
                            var err = HResultUtils.GetErrorMessageFromHResult(hResult);
                            logger.Warn($"[Path]{fullPath} 设置占位符失败 [Msg]{err}");
                            return (false, hResult);
                        }
                        return (true, hResult);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(idPtr);
                    }
                }
            });
            hResult = convertHResult;
            return result;
        }

        /// <summary>
        /// Turns a placeholder back into a regular item under the write lock: a missing path gives
        /// false, and a path that is not a cloud item gives true because there is nothing to
        /// revert.
        /// </summary>
        public static bool TryRevertPlaceholder(string fullPath)
        {
            if (!IOUtils.Exists(fullPath))
            {
                return false;
            }
            if (!CloudFileUtils.IsCloudFileItem(fullPath))
            {
                return true;
            }

            return RWLock.RunWithWriteLock(fullPath, () =>
            {
                int hResult = 0;
                using CloudFileSafeFileHandle handle = new(fullPath, FileShare.None);
                if (handle.IsInvalid)
                {
                    logger.Warn($"failed to Revert placeholder [path]{fullPath} [Win32ErrorCode]{Marshal.GetLastWin32Error()}");
                    return false;
                }

                // Exceptions from the revert call are caught inside the lambda and reported as
                // false, so this method does not throw for them.
                try
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"[path]{fullPath} Default PID revert, dehydrate placehodler");
                    }
                    hResult = CfApi.CfRevertPlaceholder(handle.GetWin32Handle(), CfApi.CF_REVERT_FLAGS.None, 0);
                    if (hResult != 0)
                    {
                        var err = HResultUtils.GetErrorMessageFromHResult(hResult);
                        logger.Warn($"[Path]{fullPath} revert placeholder failed, [reason]{err}");
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Warn($"[Path]{fullPath} revert placeholder failed", ex);
                    return false;
                }
            });
        }

        public static void TryRevertPlaceholderRecursive(string fullPath)
        {
            try
            {
                // 查看是否存在于现有的同步根目录重叠, 防止目录不存在时使用CloudMirror目录向上回溯到C盘根目录
                if (CloudFileUtils.IsPathOverlapWithExistingSyncRoots(fullPath))
                {
                    // Stops before any walking when the path overlaps an existing sync root, so
                    // those roots and the directories above them are left untouched.
                    logger.Warn("触发TryRevertPlaceholderRecursive回溯逻辑，但overlap已有同步根目录，放弃向上回溯");
                    return;
                }
                // Walks from fullPath upward, reverting each directory until a revert fails, the
                // path is no longer a directory, or the volume root is reached; for C:\Sync\a it
                // reverts C:\Sync\a, then C:\Sync, and stops at C:\ because GetPathRoot("C:\")
                // equals the path.
                var currentPath = fullPath;
                // 如果删除文件的上层目录为空or只剩sparse placeholder or 子目录也必须都满足上述条件时，尝试向上递归一次目录
                while (Directory.Exists(currentPath) && !Path.GetPathRoot(currentPath).Equals(currentPath, StringComparison.OrdinalIgnoreCase))
                {
                    // TryRevertPlaceholder returns true for an ordinary directory, so plain
                    // directories do not end the walk.
                    if (!TryRevertPlaceholder(currentPath))
                    {
                        break;
                    }
                    currentPath = Path.GetDirectoryName(currentPath);
                }
            }
            catch (Exception ex)
            {
                // Failures anywhere in the walk are logged and swallowed; directories already
                // reverted stay reverted.
                logger.Warn("向上回溯占位符失败", ex);
            }
        }

        /// <summary>
        /// 占位文件状态不仅用于表示区分文件和文件夹，还记录了当前文件的状态、用户设置状态
        /// </summary>
        public static CfApi.CF_PLACEHOLDER_BASIC_INFO GetPlaceholderBasicInfo(string fullPath)
        {
            // A blank path throws ArgumentNullException, a failed open throws IOException, and a
            // nonzero HRESULT throws a plain Exception; callers such as TrySetPinState and
            // IsItemExcluded catch these.
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException("指定的路径为空");
            }
            return RWLock.RunWithReadLock(fullPath, () =>
            {

                using var handle = new CloudFileSafeFileHandle(fullPath, FileShare.Read);
                if (handle.IsInvalid)
                {
                    var msg = $"IO error, failed to get placeholder file or directory basic info [Path]{fullPath} [Win32ErrorCode]{Marshal.GetLastWin32Error()}";
                    throw new IOException(msg);
                }
                // The unmanaged buffer is sized to the managed CF_PLACEHOLDER_BASIC_INFO layout,
                // filled by CfGetPlaceholderInfo, marshaled back into a struct, and freed in the
                // finally block.
                var resultLength = Marshal.SizeOf(typeof(CfApi.CF_PLACEHOLDER_BASIC_INFO));
                var infoPtr = Marshal.AllocHGlobal(resultLength);
                try
                {
                    var hResult = CfApi.CfGetPlaceholderInfo(handle.GetWin32Handle(), CfApi.CF_PLACEHOLDER_INFO_CLASS.Basic, infoPtr, (UInt32)resultLength, out var returnedLength);
                    if (hResult != 0)
                    {
                        var errorMsg = HResultUtils.GetErrorMessageFromHResult(hResult);
                        logger.Warn($"CfGetPlaceholderInfo failed. {errorMsg}");
                        throw new Exception($"IO error, failed to get placeholder file or directory basic info [Path]{fullPath} {errorMsg}");
                    }
                    return (CfApi.CF_PLACEHOLDER_BASIC_INFO)Marshal.PtrToStructure(infoPtr, typeof(CfApi.CF_PLACEHOLDER_BASIC_INFO));
                }
                finally
                {
                    Marshal.FreeHGlobal(infoPtr);
                }
            });

        }

        /// <summary>
        /// Same steps as GetPlaceholderBasicInfo but asks for the Standard info class, with the
        /// buffer sized to CF_PLACEHOLDER_STANDARD_INFO.
        /// </summary>
        public static CfApi.CF_PLACEHOLDER_STANDARD_INFO GetPlaceholderStandardInfo(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException("指定的路径为空");
            }
            return RWLock.RunWithReadLock(fullPath, () =>
            {
                using CloudFileSafeFileHandle handle = new(fullPath, FileShare.Read);
                if (handle.IsInvalid)
                {
                    var msg = $"IO error, failed to get placeholder file or directory basic info [Path]{fullPath} [Win32ErrorCode]{Marshal.GetLastWin32Error()}";
                    throw new IOException(msg);
                }
                var resultLength = Marshal.SizeOf(typeof(CfApi.CF_PLACEHOLDER_STANDARD_INFO));
                var infoPtr = Marshal.AllocHGlobal(resultLength);
                try
                {
                    var hResult = CfApi.CfGetPlaceholderInfo(handle.GetWin32Handle(), CfApi.CF_PLACEHOLDER_INFO_CLASS.Standard, infoPtr, (UInt32)resultLength, out var returnedLength);
                    if (hResult != 0)
                    {
                        var errorMsg = HResultUtils.GetErrorMessageFromHResult(hResult);
                        logger.Warn($"CfGetPlaceholderInfo failed. {errorMsg}");
                        throw new Exception($"IO error, failed to get placeholder file or directory standard info [Path]{fullPath} {errorMsg}");
                    }
                    return (CfApi.CF_PLACEHOLDER_STANDARD_INFO)Marshal.PtrToStructure(infoPtr, typeof(CfApi.CF_PLACEHOLDER_STANDARD_INFO));
                }
                finally
                {
                    Marshal.FreeHGlobal(infoPtr);
                }
            });
        }

        /// <summary>
        /// Returns -1 when the placeholder has no identity; otherwise BitConverter.ToInt64 reads
        /// the first 8 bytes, so an id stored by Create or TryConvertToPlaceholder, for example 42,
        /// comes back as 42 on a machine with the same byte order, and an identity shorter than 8
        /// bytes makes ToInt64 throw ArgumentException.
        /// </summary>
        public static long GetPlaceholderFileId(string fullPath)
        {
            var placeholderIdByte = GetPlaceholderFileIdBuffer(fullPath);
            if (placeholderIdByte.Length == 0)
            {
                return -1;
            }
            return BitConverter.ToInt64(placeholderIdByte, 0);
        }

        private static byte[] GetPlaceholderFileIdBuffer(string fullPath)
        {
            // A blank path yields an empty buffer, which GetPlaceholderFileId turns into -1;
            // exceptions from GetPlaceholderBasicInfo are not caught here.
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return [];
            }
            var basicInfoBuff = GetPlaceholderBasicInfo(fullPath);
            if (basicInfoBuff.FileIdentityLength <= 0)
            {
                return [];
            }
            byte[] fileIdentityBytes = new byte[basicInfoBuff.FileIdentityLength];
            // Copies exactly FileIdentityLength bytes out of the identity array held in the basic
            // info struct.
            Array.Copy(basicInfoBuff.FileIdentity, fileIdentityBytes, (long)basicInfoBuff.FileIdentityLength);
            return fileIdentityBytes;
        }

        #region StorageProvider包装/对应的属性方法
        /// <summary>
        /// Returns null when the path is blank, is not a cloud item, the property cannot be read,
        /// or its value does not parse as UInt32; the value is converted with ToString and
        /// UInt32.TryParse, so a stored 5 becomes "5" and then the enum value 5.
        /// </summary>
        public static StorageProviderState? GetStorageProviderStateProp(string fullPath)
        {
            var prop = GetCloudFilePlaceholderPropVariant(fullPath, SystemProperties.StorageProviderState);
            if (prop != null && prop.Value != null)
            {
                if (UInt32.TryParse(prop.Value.ToString(), out var result))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"GetFileStorageProviderState [Path]{fullPath} [State]{(StorageProviderState)result}");
                    }
                    return (StorageProviderState)result;
                }
            }
            return null;
        }

        /// <summary>
        /// Same read-and-parse steps as GetStorageProviderStateProp, for the sync transfer status
        /// property.
        /// </summary>
        public static SyncTransferStatus? GetSyncTransferStatusProp(string fullPath)
        {
            var prop = GetCloudFilePlaceholderPropVariant(fullPath, SystemProperties.SyncTransferStatus);
            if (prop != null && prop.Value != null)
            {
                if (UInt32.TryParse(prop.Value.ToString(), out var result))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"GetSyncTransferStatusProp [Path]{fullPath} [STATE]{(SyncTransferStatus)result}");
                    }
                    return (SyncTransferStatus)result;
                }
            }
            return null;
        }

        /// <summary>
        /// Same read-and-parse steps, for the offline availability status property.
        /// </summary>
        public static FileOfflineAvailabilityStatus? GetFileOfflineAvailabilityStatusProp(string fullPath)
        {
            var prop = GetCloudFilePlaceholderPropVariant(fullPath, SystemProperties.FileOfflineAvailabilityStatus);
            if (prop != null && prop.Value != null)
            {
                if (UInt32.TryParse(prop.Value.ToString(), out var result))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"[path]{fullPath} [state]{(FileOfflineAvailabilityStatus)result}");
                    }
                    return (FileOfflineAvailabilityStatus)result;
                }
            }
            return null;
        }

        /// <summary>
        /// Same read-and-parse steps, for the placeholder status property.
        /// </summary>
        public static PlaceholderStates? GetFilePlaceholderStatusProp(string fullPath)
        {
            var prop = GetCloudFilePlaceholderPropVariant(fullPath, SystemProperties.FilePlaceholderStatus);
            if (prop != null && prop.Value != null)
            {
                if (UInt32.TryParse(prop.Value.ToString(), out var result))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"[path]{fullPath} [state]{(PlaceholderStates)result}");
                    }
                    return (PlaceholderStates)result;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens a read-only property store (GPS_DEFAULT) for the item, reads one key, and returns
        /// null on any failure, including exceptions, which are logged rather than raised.
        /// </summary>
        private static PropVariant? GetCloudFilePlaceholderPropVariant(string fullPath, PropertyKey propertyKey)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return null;
            }
            if (!CloudFileUtils.IsCloudFileItem(fullPath))
            {
                return null;
            }
            try
            {
                var hr = ShellNativeMethods.SHGetPropertyStoreFromParsingName(IOUtils.EnsureExtendedPrefixIfNeeded(fullPath), null, ShellNativeMethods.GETPROPERTYSTOREFLAGS.GPS_DEFAULT, typeof(IPropertyStore).GUID, out var store);

                try
                {
                    if (hr != 0)
                    {
                        logger.Warn($"Failed when call SHGetPropertyStoreFromParsingName for file `{fullPath}` [reason]{HResultUtils.GetErrorMessageFromHResult(hr)}");
                        return null;
                    }

                    PropVariant propVariant = new();
                    hr = store.GetValue(ref propertyKey, propVariant);
                    if (hr != 0)
                    {
                        logger.Warn($"failed to get property [file]{fullPath} [reason]{HResultUtils.GetErrorMessageFromHResult(hr)}");
                        return null;
                    }
                    return propVariant;
                }
                finally
                {
                    // store may be null when the open failed, so the COM object is released only
                    // when one was returned, including on the early returns above.
                    if (store != null)
                    {
                        Marshal.ReleaseComObject(store);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"获取属性失败 [key]{propertyKey} [path]{fullPath}", ex);
            }
            return null;
        }
        #endregion

        #region 云同步状态特殊文件/目录处理

        /// <summary>
        /// 判断一个目录或文件是否是Excluded文件（在CloudSync中显示Selective Sync标记）
        /// </summary>
        public static bool IsItemExcluded(string fullPath)
        {
            // 需要注意的是，只有.normal文件(对应InSync,Regular File)其Selective Sync状态的判定才生效 对于dehydrated file(对应Smart Placeholder Regular File with offline, 不同于Regular File，其额外包含IsUsingExclude)
            // .normal文件Excluded，即使没有IN_SYNC标记也会显示出来 https://learn.microsoft.com/en-us/answers/questions/1493181/cloud-filter-api-not-working-as-expected?comment=question#answer-1508505
            if (!CloudFileUtils.IsCloudFileItem(fullPath))
            {
                return false;
            }
            // The item's pin state decides the answer; any failure while reading it is logged and
            // reported as not excluded.
            try
            {
                var cloudFileInfo = GetPlaceholderBasicInfo(fullPath);
                return cloudFileInfo.PinState == CfApi.CF_PIN_STATE.Excluded;
            }
            catch (Exception ex)
            {
                logger.Warn($"判断文件被Exclued失败，强制返回{false}, path: {fullPath}", ex);
                return false;
            }
        }

        /// <summary>
        /// 清除占位文件的Excluded状态
        /// </summary>
        public static bool ClearExcludedPinState(string fullPath)
        {
            // Non-cloud items return false; otherwise the pin state is set to Unspecified on this
            // item only and without force, so an item already Unspecified also returns false.
            if (!CloudFileUtils.IsCloudFileItem(fullPath))
            {
                return false;
            }
            return TrySetPinState(fullPath, CfApi.CF_PIN_STATE.Unspecified, CfApi.CF_SET_PIN_FLAGS.None);
        }

        /// <summary>
        /// 设置卸载同步后，保存的Placeholder标志位同步错误
        /// </summary>
        public static bool SetSyncError(string fullPath, bool setError = true)
        {
            // https://learn.microsoft.com/en-us/windows/win32/fileio/cloud-files-sync-root-metadata?redirectedfrom=MSDN#writing-sync-status-details-to-file-and-directory-metadata
            PropertyKey propkey = SystemProperties.LastSyncError;
            // Raising the flag writes E_FAIL tagged as VT_UI4; clearing writes an empty
            // PropVariant to the same key.
            PropVariant propVariant = setError ? new PropVariant(E_FAIL) { VarType = PropertyType.VT_UI4 } : new PropVariant();
            return SetCloudFilePlaceholderPropVariant(fullPath, propkey, propVariant);
        }

        /// <summary>
        /// 设置卸载同步后，保存的Placeholder标志位同步冲突
        /// </summary>
        public static bool SetSyncWarning(string fullPath, bool setWarning = true)
        {
            // https://learn.microsoft.com/en-us/windows/win32/fileio/cloud-files-sync-root-metadata?redirectedfrom=MSDN#writing-sync-status-details-to-file-and-directory-metadata
            PropertyKey propkey = SystemProperties.LastSyncWarning;
            // Same as SetSyncError but for the last sync warning key.
            PropVariant propVariant = setWarning ? new PropVariant(E_FAIL) { VarType = PropertyType.VT_UI4 } : new PropVariant();
            return SetCloudFilePlaceholderPropVariant(fullPath, propkey, propVariant);
        }

        /// <summary>
        /// 设置Placeholder的显示状态
        /// </summary>
        public static bool SetCloudFileSyncTransferStatus(string fullPath, SyncTransferStatus transferStatus)
        {
            // The enum value is written as an Int32 PropVariant.
            PropertyKey propKey = SystemProperties.SyncTransferStatus;
            PropVariant propVariant = new((Int32)transferStatus);
            return SetCloudFilePlaceholderPropVariant(fullPath, propKey, propVariant);
        }

        /// <summary>
        /// Returns false for a blank path, a non-cloud item, a store that cannot be opened, or a
        /// failed SetValue; true means SetValue succeeded and Commit was called, since Commit's
        /// result is not inspected.
        /// </summary>
        private static bool SetCloudFilePlaceholderPropVariant(string fullPath, PropertyKey propkey, PropVariant propVariant)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return false;
            }
            if (!CloudFileUtils.IsCloudFileItem(fullPath))
            {
                return false;
            }
            try
            {
                // The store is opened read-write but limited to volatile properties, so only those
                // keys can be written through it.
                var hr = ShellNativeMethods.SHGetPropertyStoreFromParsingName(IOUtils.EnsureExtendedPrefixIfNeeded(fullPath), null, ShellNativeMethods.GETPROPERTYSTOREFLAGS.GPS_READWRITE | ShellNativeMethods.GETPROPERTYSTOREFLAGS.GPS_VOLATILEPROPERTIESONLY, typeof(IPropertyStore).GUID, out var store);

                try
                {
                    // A failed open is logged only at debug level, unlike the other failures here,
                    // which log as warnings.
                    if (hr != 0)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"Failed when call SHGetPropertyStoreFromParsingName for file `{fullPath}` [Win32ErrorCode]{hr}, {HResultUtils.GetErrorMessageFromHResult(hr)}");
                        }
                        return false;
                    }
                    hr = store.SetValue(ref propkey, propVariant);
                    if (hr != 0)
                    {
                        logger.Warn($"failed to set property, class: PropVariant [hResult]{hr} [path]{fullPath}");
                        return false;
                    }
                    // Commit writes the change to the item; without it the new value would not be
                    // saved before the store is released.
                    store.Commit();
                    return true;
                }
                finally
                {
                    if (store != null)
                    {
                        Marshal.ReleaseComObject(store);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"failed to set property key: `{propkey}` file: `{fullPath}`", ex);
            }
            return false;
        }

        #endregion
    }

}
