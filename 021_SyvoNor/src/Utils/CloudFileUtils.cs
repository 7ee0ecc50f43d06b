using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Win32;
using SyvoNor.Interop;
using static SyvoNor.Utils.DirectoryUtils;

namespace SyvoNor.Utils;

public static class CloudFileUtils
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// This is set once in the static constructor and is true only when CfGetPlatformInfo returned
    /// 0.
    /// </summary>
    public static bool IsCloudFileSupported { get; }

    public static bool IsCloudFilesContextMenuSupported { get; } = BasicUtils.IsWin11OrGreater;

    public static bool IsStorageProviderStatusUISupported { get; }

    public static bool IsStorageProviderCopyHookSupported { get; }

    [StructLayout(LayoutKind.Sequential)]
    private struct PlatformInfo
    {
        public uint MajorVersion;
        public uint MinorVersion;
        public uint BuildNumber;

        public override string ToString()
        {
            return $@"{{{nameof(MajorVersion)}={MajorVersion},{nameof(MinorVersion)}={MinorVersion},{nameof(BuildNumber)}={BuildNumber}}}";
        }
    }
    /// <summary>
    /// Retrieves the platform version information of the cloud files component that is running on the system.
    /// </summary>
    /// <param name="pInfo">A pointer to a <see cref="PlatformInfo"/> structure to populate.</param>
    /// <returns>Returns an <c>HRESULT</c>.</returns>
    /// <seealso href="https://learn.microsoft.com/windows/win32/api/cfapi/nf-cfapi-cfgetplatforminfo"/>
    [DllImport(@"cldapi.dll", EntryPoint = "CfGetPlatformInfo", CallingConvention = CallingConvention.StdCall)]
    private static extern int CfGetPlatformInfo(out PlatformInfo pInfo);

    static CloudFileUtils()
    {
        if (bool.TryParse(ConfigurationManager.AppSettings.Get("assume_cloud_files_context_menu_support"), out var forceCloudFilesContextMenuSupport)) // If the user manually assume context menu is supported.
        {
            // The setting can only switch the context menu off, since it is combined with the
            // Windows 11 check using AND. A value of "true" on an older OS leaves it false, and a
            // missing or unparsable value keeps the OS result.
            IsCloudFilesContextMenuSupported &= forceCloudFilesContextMenuSupport;
        }

        var version = Environment.OSVersion.Version;
        // Below build 17134 the cloud files API is not called at all, and IsCloudFileSupported
        // keeps its default of false.
        if (version >= new Version(10, 0, 17134)) // Windows 10 1803
        {
            try
            {
                // A nonzero HRESULT, a missing cldapi.dll or any other exception leaves support
                // off, so a failing probe never stops the type from initializing.
                var hr = CfGetPlatformInfo(out var cfPlatformInfo);
                if (hr != 0)
                {
                    Log.Warn(string.Format("cloud file api is not supported because CfGetPlatformInfo returned 0x{0:X8}", hr));
                }
                else
                {
                    Log.Info(string.Format("cloud file api build {0}", cfPlatformInfo));
                    IsCloudFileSupported = true;
                }
            }
            catch (DllNotFoundException)
            {
                Log.Warn("cloud file api is not supported because there is no cldapi.dll");
                IsCloudFileSupported = false;
            }
            catch (Exception ex)
            {
                Log.Warn("cloud file api is not supported because an unknown Exception", ex);
                IsCloudFileSupported = false;
            }
        }

        // These feature flags depend on the probe succeeding, not just on the OS build. Build
        // 22621 enables the status UI and build 19044 enables the copy hook.
        if (IsCloudFileSupported)
        {
            if (version >= new Version(10, 0, 22621))
            {
                IsStorageProviderStatusUISupported = true;
            }
            if (version >= new Version(10, 0, 19044))
            {
                IsStorageProviderCopyHookSupported = true;
            }
        }
    }

    /// <summary>
    /// When the API is unsupported this returns false without needing SetCloudFileEnabled.
    /// Otherwise SetCloudFileEnabled must run first, or the getter throws.
    /// </summary>
    public static bool IsCloudFileEnabled
    {
        get
        {
            if (!IsCloudFileSupported)
            {
                return false;
            }
            // The lock pairs with the one in SetCloudFileEnabled, so a read never sees the flag
            // while it is being set.
            lock (SyncRoot)
            {
                if (null == _isCloudFileEnabled)
                {
                    throw new ArgumentNullException(nameof(_isCloudFileEnabled),
                            nameof(SetCloudFileEnabled) + " should be called on start-up.");
                }

                return (bool)_isCloudFileEnabled;
            }
        }
    }

    /// <summary>
    /// The result is computed on first read and cached with no lock. If this is read before
    /// SetCloudFileEnabled on a supported system, IsCloudFileEnabled throws out of it.
    /// </summary>
    public static bool IsOnDemandPopulationEnabled
    {
        get
        {
            if (null == _isOnDemandPopulationEnabled)
            {
                _isOnDemandPopulationEnabled = isOnDemandPopulationEnabled();
            }

            return (bool)_isOnDemandPopulationEnabled;
        }
    }

    /// <summary>
    /// This is cached on first read like IsOnDemandPopulationEnabled, and has the same ordering
    /// requirement on SetCloudFileEnabled.
    /// </summary>
    public static bool IsNotifyDeleteCallbackEnabled
    {
        get
        {
            if (null == _isNotifyDeleteCallbackEnabled)
            {
                _isNotifyDeleteCallbackEnabled = isNotifyDeleteCallbackEnabled();
            }

            return (bool)_isNotifyDeleteCallbackEnabled;
        }
    }
    /// <summary>
    /// The flag is off unless cloud files are both supported and enabled and the setting parses as
    /// true. A setting that fails to read is logged and treated as false.
    /// </summary>
    private static bool isOnDemandPopulationEnabled()
    {
        if (!IsCloudFileSupported)
        {
            return false;
        }

        if (!IsCloudFileEnabled)
        {
            return false;
        }

        try
        {
            if (bool.TryParse(ConfigurationManager.AppSettings.Get("renlenia.cloud_filter.on_demand_population.enable"), out var enable))
            {
                return enable; // Can be false
            }
            return false; // Default to false unless configured to be enabled
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to get cloud filter enable from configurations.", ex);
            return false; // Default to false unless configured to be enabled
        }
    }

    /// <summary>
    /// This follows the same rules as isOnDemandPopulationEnabled but reads the
    /// always_delete_in_cloud setting.
    /// </summary>
    private static bool isNotifyDeleteCallbackEnabled()
    {
        if (!IsCloudFileSupported)
        {
            return false;
        }

        if (!IsCloudFileEnabled)
        {
            return false;
        }

        try
        {
            if (bool.TryParse(ConfigurationManager.AppSettings.Get("renlenia.cloud_filter.on_demand_population.always_delete_in_cloud"), out var enable))
            {
                return enable; // Can be false
            }
            return false; // Default to false unless configured to be enabled
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to get cloud filter delete callback from configurations.", ex);
            return false; // Default to false unless configured to be enabled
        }
    }

    private static bool? _isCloudFileEnabled;
    private static bool? _isOnDemandPopulationEnabled;
    private static bool? _isNotifyDeleteCallbackEnabled;

    public static int OnDemandPopulationConvertThreshold
    {
        get
        {
            if (null == _onDemandPopulationConvertThreshold)
            {
                // Negative or unparsable values are ignored, and the threshold then falls back to
                // 50. Zero is accepted.
                if (int.TryParse(ConfigurationManager.AppSettings.Get("renlenia.cloud_filter.on_demand_population.convert_threshold"), out var value) && ((value >= 0)))
                {
                    _onDemandPopulationConvertThreshold = value;
                }
                _onDemandPopulationConvertThreshold ??= 50;
            }
            return (int)_onDemandPopulationConvertThreshold;
        }
    }
    private static int? _onDemandPopulationConvertThreshold;

    public static OnDemandPopulationPolicy OnDemandPopulationPolicy
    {
        get
        {
            if (null == _onDemandPopulationPolicy)
            {
                // Only 0 through 3 are accepted; anything else, or a missing value, gives Auto.
                // The value is read once and then cached for the life of the process.
                if (int.TryParse(ConfigurationManager.AppSettings.Get("renlenia.cloud_filter.on_demand_population.policy"), out var value) && ((value >= 0) && (value <= 3)))
                {
                    _onDemandPopulationPolicy = (OnDemandPopulationPolicy)value;
                }
                _onDemandPopulationPolicy ??= OnDemandPopulationPolicy.Auto;
            }
            return (OnDemandPopulationPolicy)_onDemandPopulationPolicy;
        }
    }
    private static OnDemandPopulationPolicy? _onDemandPopulationPolicy;

    private static readonly object SyncRoot = new();

    public static void SetCloudFileEnabled(bool enable)
    {
        Log.Info($"Enable cloud file support: {enable}");

        // Enabling is refused when the probe failed, but disabling is always allowed.
        if (enable)
        {
            Preconditions.CheckState(IsCloudFileSupported, "Cloud file is not supported on this system.", Array.Empty<object>());
        }

        lock (SyncRoot)
        {
            _isCloudFileEnabled = enable;
        }
    }
    /// <summary>
    /// Check if the path is a cloud file item. This method will retrieve the attribute of the file content.
    /// If we cannot retrieve the file attribute, it will return <see langword="false"/>.
    /// If it's a directory, when it has the <see cref="FileAttributes.Directory"/> (0x10), it will be handled as a directory, otherwise as a file.
    /// </summary>
    /// <param name="path">The path to check</param>
    /// <returns><see langword="true"/> if it's a cloud file item. <see langword="false"/> if it's a general NTFS file system item or unknown</returns>
    public static bool IsCloudFileItem(string path)
    {
        // A null, empty or whitespace path returns false without touching the file system.
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        var attributes = Kernel32.GetFileAttributes(path.EnsureExtendedPrefixIfNeeded());
        // GetFileAttributes signals failure with (DWORD)-1, which is -1 once read as an int. A
        // missing or unreadable path therefore reports "not a cloud item" rather than throwing.
        if (attributes == unchecked((int)0xffffffff)) // INVALID_FILE_ATTRIBUTES (DWORD)-1
        {
            return false;
        }
        else
        {
            // The attributes are passed along so the helper can skip FindFirstFileEx for items
            // without the reparse-point attribute.
            return isCloudFileItem(path, attributes);
        }
    }
    /// <summary>
    /// Check if the file is a cloud file placeholder with sparse attribute. A cloud file with the files content downloaded won't return <see langword="true"/>. This method will retrieve the attribute of the file content.
    /// If we cannot retrieve the file attribute, it will return <see langword="false"/>.
    /// If it's a directory, when it has the <see cref="FileAttributes.Directory"/> (0x10), it will return <see langword="false"/>.
    /// </summary>
    /// <param name="path">The path to check</param>
    /// <returns><see langword="true"/> if it's a cloud file item. <see langword="false"/> if it's a general NTFS file system item or unknown</returns>
    public static bool IsSparsePlaceholder(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        var attributes = Kernel32.GetFileAttributes(path.EnsureExtendedPrefixIfNeeded());
        if (attributes == unchecked((int)0xffffffff)) // INVALID_FILE_ATTRIBUTES (DWORD)-1
        {
            return false;
        }

        // Directories are rejected first, so a folder placeholder can never count as a sparse file
        // placeholder. The reparse and sparse attributes must then both be present before the tag
        // is read.
        if ((attributes & (int)FileAttributes.Directory) > 0)
        {
            return false;
        }

        if ((attributes & (int)FileAttributes.ReparsePoint) <= 0)
        {
            return false;
        }

        if ((attributes & (int)FileAttributes.SparseFile) <= 0)
        {
            return false;
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winbase/ns-winbase-win32_find_dataw
        var fileHandle = Kernel32.FindFirstFileEx(path.EnsureExtendedPrefixIfNeeded(),
            FINDEX_INFO_LEVELS.FindExInfoBasic,
            out var findData,
            FINDEX_SEARCH_OPS.FindExSearchNameMatch,
            IntPtr.Zero,
            0);

        try
        {
            // When the lookup fails, the item is reported as not a placeholder instead of raising
            // an error.
            if (fileHandle.IsInvalid) // INVALID_HANDLE_VALUE (HANDLE)(LONG_PTR)-1
            {
                return false;
            }
            else
            {
                var tag = findData.dwReserved0;
                // The mask keeps bits 12-15 of the reparse tag, so the shift yields 0..15; for
                // example 0x9000_401A gives 0x4000 >> 12 = 4. Any tag, cloud or not, lands in that
                // range, so the range test on its own never rejects a value.
                var cloudFileType = (tag & IO_REPARSE_TAG_CLOUD_MASK) >> 12; // & 0xf000
                if (0 <= cloudFileType && cloudFileType <= 15)
                {
                    // Only the two listed tags count as a sparse placeholder here: the base cloud
                    // tag and the variant with 4 in bits 12-15. Every other cloud variant returns
                    // false even though it passed the range test.
                    return (tag == IO_REPARSE_TAG_CLOUD_4 || tag == IO_REPARSE_TAG_CLOUD);
                }

                return false;
            }
        }
        finally
        {
            // The finally block releases the find handle on every path, including the early return
            // for an invalid handle.
            fileHandle?.Dispose();
        }
    }
    /// <summary>
    /// Check if the directory is a cloud file on demand population directory with sparse attribute. 
    /// If we cannot retrieve the directory attribute, it will return <see langword="false"/>.
    /// If it's a file and does not has the <see cref="FileAttributes.Directory"/> (0x10), it will return <see langword="false"/>.
    /// </summary>
    /// <param name="path">The path to check</param>
    /// <returns><see langword="true"/> if it's a cloud file item. <see langword="false"/> if it's a general NTFS file system item or unknown</returns>
    public static bool IsOnDemandPopulationDir(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        var attributes = Kernel32.GetFileAttributes(path.EnsureExtendedPrefixIfNeeded());
        if (attributes == unchecked((int)0xffffffff)) // INVALID_FILE_ATTRIBUTES (DWORD)-1
        {
            return false;
        }

        if ((attributes & (int)FileAttributes.Directory) <= 0)
        {
            return false;
        }

        // A directory without the recall-on-data-access attribute is treated as fully populated,
        // and the reparse tag is not read for it.
        if ((attributes & FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS) <= 0)
        {
            return false;
        }

        return isCloudFileItem(path, attributes);
    }

    public const int ERROR_FLT_DO_NOT_ATTACH = -2145452017;

    /// <summary>
    /// A value which is used to "identify" the status of the file. You can check if the solution works by viewing the Status column in File Explorer or CLDAPI.DLL's CF_PLACEHOLDER_INFO structure passed into CfGetPlaceholderInfo
    /// </summary>
    public const uint FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS = 0x00400000;

    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD = 0x9000_001A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_1 = 0x9000_101A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_2 = 0x9000_201A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_3 = 0x9000_301A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_4 = 0x9000_401A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_5 = 0x9000_501A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_6 = 0x9000_601A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_7 = 0x9000_701A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_8 = 0x9000_801A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_9 = 0x9000_901A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_A = 0x9000_A01A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_B = 0x9000_B01A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_C = 0x9000_C01A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_D = 0x9000_D01A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_E = 0x9000_E01A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_F = 0x9000_F01A;
    /// <summary>
    /// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-fscc/c8e77b37-3909-4fe6-a4ea-2b9d423b1ee4
    /// </summary>
    private const uint IO_REPARSE_TAG_CLOUD_MASK = 0x0000_F000;

    public const string CLOUD_FILTER_SERVICE_NAME = "cldflt";
    private const string SYNC_ROOT_MANAGER_REG_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager";

    /// <summary>
    /// The attributes must come from GetFileAttributes for the same path. The find lookup is only
    /// made when the ReparsePoint bit is set.
    /// </summary>
    private static bool isCloudFileItem(string path, int attributes)
    {
        if ((attributes & (int)FileAttributes.ReparsePoint) <= 0)
        {
            return false;
        }

        // https://learn.microsoft.com/en-us/windows/win32/api/winbase/ns-winbase-win32_find_dataw
        var fileHandle = Kernel32.FindFirstFileEx(path.EnsureExtendedPrefixIfNeeded(),
            FINDEX_INFO_LEVELS.FindExInfoBasic,
            out var findData,
            FINDEX_SEARCH_OPS.FindExSearchNameMatch,
            IntPtr.Zero,
            0);

        try
        {
            if (fileHandle.IsInvalid) // INVALID_HANDLE_VALUE (HANDLE)(LONG_PTR)-1
            {
                return false;
            }
            else
            {
                // dwReserved0 holds the reparse tag only when the item has the reparse-point
                // attribute, which is why that attribute is checked before FindFirstFileEx is
                // called.
                var tag = findData.dwReserved0;
                var cloudFileType = (tag & IO_REPARSE_TAG_CLOUD_MASK) >> 12; // & 0xf000
                // The branch is taken only when the tag, with bits 12-15 cleared, equals the base
                // cloud tag. The caller has already required the ReparsePoint attribute before
                // this point.
                if (0 <= cloudFileType && cloudFileType <= 15 && ((uint)tag & ~IO_REPARSE_TAG_CLOUD_MASK) == IO_REPARSE_TAG_CLOUD)
                {
                    return true;
                }

                return false;
            }
        }
        finally
        {
            fileHandle?.Dispose();
        }
    }

    /// <summary>
    /// Checks if the given path overlap with any existing sync roots.
    /// </summary>
    /// <param name="path">The path to check for overlap.</param>
    /// <returns>True if the path overlaps with any existing sync root, false otherwise.</returns>
    public static bool IsPathOverlapWithExistingSyncRoots(string path)
    {
        // Overlap means either path contains the other, so both directions are tested. The first
        // root that matches ends the search.
        foreach (var existingSyncRootPath in GetExistingSyncRootPathsFromRegistry())
        {
            if (IsDescendant(path, existingSyncRootPath, true))
            {
                return true;
            }
            if (IsDescendant(existingSyncRootPath, path, true))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether a given path is inside any of the existing sync roots.
    /// </summary>
    /// <param name="path">The path to check.</param>
    /// <returns>True if the path is inside an existing sync root, false otherwise.</returns>
    public static bool IsPathInsideExistingSyncRoots(string path)
    {
        // Only containment of the path inside a registered root counts here; a root lying under
        // the path does not.
        foreach (var existingSyncRootPath in GetExistingSyncRootPathsFromRegistry())
        {
            if (IsDescendant(existingSyncRootPath, path, true))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Retrieves the existing sync root paths from the registry.
    /// </summary>
    /// <returns>A list of existing sync root paths.</returns>
    public static List<string> GetExistingSyncRootPathsFromRegistry()
    {
        // If the registry key is missing or unreadable the list comes back empty, so callers treat
        // that case as "no sync roots".
        List<string> result = new();
        try
        {
            using var cloudSyncRootMgrKey = Registry.LocalMachine.OpenSubKey(SYNC_ROOT_MANAGER_REG_KEY, writable: false);
            if (cloudSyncRootMgrKey != null)
            {
                foreach (var id in cloudSyncRootMgrKey.GetSubKeyNames())
                {
                    using var userSyncRoots =
                        cloudSyncRootMgrKey.OpenSubKey($@"{id}\UserSyncRoots", writable: false);
                    // Providers without a UserSyncRoots subkey have no registered folders and are
                    // skipped.
                    if (userSyncRoots is null)
                    {
                        continue; // providerId
                    }
                    foreach (var accountId in userSyncRoots.GetValueNames())
                    {
                        try
                        {
                            // Each value under UserSyncRoots maps an account to a root path. Empty
                            // or non-rooted values are dropped, and a bad value is logged without
                            // stopping the loop.
                            var syncRootPath = userSyncRoots.GetValue(accountId, string.Empty).ToString();
                            if (!string.IsNullOrWhiteSpace(syncRootPath) && Path.IsPathRooted(syncRootPath))
                            {
                                result.Add(syncRootPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warn($"Failed to load RootFolderPath from {userSyncRoots.Name}", ex);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warn($"Failed to load sync root data from SyncRootManager", ex);
        }
        return result;
    }

    public class EvroTorRootInfo
    {
        public EvroTorRootInfo(string syncRootId, string syncRootPath, string clsid)
        {
            SyncRootId = syncRootId;
            SyncRootPath = syncRootPath;
            NamespaceCLSID = clsid;
        }

        public string SyncRootId { get; set; }
        public string SyncRootPath { get; set; }
        public string NamespaceCLSID { get; set; }
    }

    /// <summary>
    /// Return the sync roots registered by this application's provider, with their paths and namespace CLSID.
    /// </summary>
    public static List<EvroTorRootInfo> GetExistingRenleniaSyncRootInfos()
    {
        var result = new List<EvroTorRootInfo>();
        try
        {
            using var cloudSyncRootMgrKey = Registry.LocalMachine.OpenSubKey(SYNC_ROOT_MANAGER_REG_KEY, writable: false);
            if (cloudSyncRootMgrKey != null)
            {
                foreach (var id in cloudSyncRootMgrKey.GetSubKeyNames())
                {
                    // SyncRootId
                    if (!id.StartsWith(CLOUD_STORAGE_PROVIDER_ID_PREFIX, StringComparison.Ordinal))
                    {
                        continue; // providerId
                    }
                    using var providerKey = cloudSyncRootMgrKey.OpenSubKey(id);
                    if (providerKey is null)
                    {
                        continue; // providerId
                    }
                    // A missing NamespaceCLSID becomes an empty string, so callers must handle an
                    // empty CLSID.
                    var clsid = providerKey.GetValue("NamespaceCLSID", string.Empty).ToString();
                    using var userSyncRoots =
                        cloudSyncRootMgrKey.OpenSubKey($@"{id}\UserSyncRoots", writable: false); // account id
                    if (userSyncRoots is null)
                    {
                        continue; // providerId
                    }
                    foreach (var accountId in userSyncRoots.GetValueNames())
                    {
                        try
                        {
                            var syncRootPath = userSyncRoots.GetValue(accountId, string.Empty).ToString();
                            if (!string.IsNullOrWhiteSpace(syncRootPath) && Path.IsPathRooted(syncRootPath))
                            {
                                // Every account root under one provider shares that provider's id
                                // and CLSID.
                                var info = new EvroTorRootInfo(id, syncRootPath, clsid);
                                result.Add(info);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warn($"Failed to load RootFolderPath from {userSyncRoots.Name}", ex);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warn($"Failed to load sync root infos from SyncRootManager", ex);
        }
        return result;
    }
}
