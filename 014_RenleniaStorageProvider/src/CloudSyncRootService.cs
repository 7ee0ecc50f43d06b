/*
 * Registers folders as Windows storage-provider sync roots, connects and disconnects Cloud Filter
 * API callbacks for them, and unregisters them along with the registry entries that belong to
 * them. Each root is a subkey under the HKLM SyncRootManager key, named by its sync root id. The
 * second '!'-separated segment of that id is used both as a UserSyncRoots value name and as a user
 * hive name under HKEY_USERS. The TARGET_FOLDER value of the subkey supplies the namespace CLSID
 * that the per-user cleanup and the pin helpers act on. For that reason, unregistration clears the
 * per-user entries before it deletes the subkey. The status query and the placeholder update on a
 * root path go through RWLock read and write locks that share the same path key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Concurrency;
using log4net;
using Microsoft.Win32;
using Renlenia.StorageProvider.Models;
using SyvoNor.Interop;
using SyvoNor.Utils;
using Polly;
using Pri.LongPath;
using Windows.Security.Cryptography;
using Windows.Storage;
using Windows.Storage.Provider;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;
using StorageProviderSyncRootManager = Windows.Storage.Provider.StorageProviderSyncRootManager;

namespace Renlenia.StorageProvider;

public partial class CloudSyncRootService : CloudFileServiceBase
{
    private const string RENLENIA = "Renlenia";
    /// <summary>
    /// Registry path under HKLM whose subkeys are the registered sync roots. Every lookup,
    /// enumeration and key deletion in this class starts here.
    /// </summary>
    private const string SYNC_ROOT_MANAGER = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager";
    /// <summary>
    /// Value name written by AddProviderStatusUIFactoryToSyncRoots, with
    /// SHELL_PROPERTY_HANDLER_CLSID as its data. It is written only when the value is not already
    /// present.
    /// </summary>
    private const string SHELL_PROPERTY_HANDLER = "StorageProviderStatusUISourceFactory";
    private const string SHELL_PROPERTY_HANDLER_CLSID = "{74B22852-8C04-4FE2-A12D-FD6BAE44A743}";
    /// <summary>
    /// Value name that AddCopyHookRegSubKeyToSyncRoots sets to COPY_HOOK_CLSID on each matching
    /// root, overwriting any existing data.
    /// </summary>
    private const string COPY_HOOK = "CopyHook";
    private const string COPY_HOOK_CLSID = "{282B6B7B-CED9-4800-8946-C687E45C4FCB}";
    /// <summary>
    /// Encoded as UTF-8 bytes and set as the Context blob of every root that RegisterAsync
    /// registers.
    /// </summary>
    private const string SYNC_ROOT_CONTEXT = "SyncRootContext";

    private static readonly ILog _logger = LogManager.GetLogger(typeof(CloudSyncRootService));

    /// <summary>
    /// Compared with exception.HResult in the retry handler of RegisterAsync. A match reverts
    /// placeholders under the path before the next attempt.
    /// </summary>
    private static readonly int SyncRootRegistrationLostHResult = HResultUtils.GetHRFromWin32Error(376);

    /// <summary>
    /// Folder under the machine-wide application-data directory. RegisterAsync's icon resource
    /// points at RESOURCE_DLL inside it, icon index 0.
    /// </summary>
    private static readonly string IconDirectory =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), RENLENIA);

    /// <summary>
    /// Creates the folder, builds a StorageProviderSyncRootInfo from rootInfo and registers it,
    /// retrying some failures. It then runs the generated tool and, for non-mirror roots, clears
    /// per-user shell entries. Any exception is logged and rethrown to the caller.
    /// </summary>
    public static async Task RegisterAsync(SyncRootCreateInfoBase rootInfo)
    {
        try
        {
            // Mirror and other roots differ in display name, recycle-bin URI versus sibling
            // grouping, the value the tool is built with, and whether the pin reset runs at the
            // end.
            bool isMirror = rootInfo is MirrorSyncRootCreateInfo;
            // The folder must exist before GetFolderFromPathAsync resolves it. CreateDirectory
            // does nothing if the folder is already there.
            Directory.CreateDirectory(rootInfo.SyncRootPath);
            SearchIndexUtils.ExcludePathFromSystemSearchIndex(rootInfo.SyncRootPath);

            var storageProviderSyncRootInfo = new StorageProviderSyncRootInfo
            {
                Id = rootInfo.GetSyncRootId(),
                AllowPinning = true,
                ProtectionMode = StorageProviderProtectionMode.Personal
            };

            var sFolder = await StorageFolder.GetFolderFromPathAsync(rootInfo.SyncRootPath);
            storageProviderSyncRootInfo.Path = sFolder;

            // A mirror root shows only ProviderStrings.Renlenia. Any other root appends its folder
            // name; for example, path D:\Work gives the name followed by " - Work".
            storageProviderSyncRootInfo.DisplayNameResource =
                (isMirror ? ProviderStrings.Renlenia : $"{ProviderStrings.Renlenia} - {Path.GetFileName(rootInfo.SyncRootPath)}");
            storageProviderSyncRootInfo.IconResource = $"{IconDirectory}\\{RESOURCE_DLL},0";
            storageProviderSyncRootInfo.HydrationPolicy = StorageProviderHydrationPolicy.Full;
            storageProviderSyncRootInfo.HydrationPolicyModifier = StorageProviderHydrationPolicyModifier.None;
            // PopulateOnDemand true maps to Full, and false maps to AlwaysFull.
            storageProviderSyncRootInfo.PopulationPolicy = rootInfo.PopulateOnDemand
                ? StorageProviderPopulationPolicy.Full
                : StorageProviderPopulationPolicy.AlwaysFull;
            // Lists the attribute changes the platform treats as taking an item out of sync: file
            // creation time, file last-write time and directory creation time.
            storageProviderSyncRootInfo.InSyncPolicy = StorageProviderInSyncPolicy.FileCreationTime
                                                       | StorageProviderInSyncPolicy.FileLastWriteTime
                                                       | StorageProviderInSyncPolicy.DirectoryCreationTime;
            storageProviderSyncRootInfo.Version = APP_VERSION;

            storageProviderSyncRootInfo.HardlinkPolicy = StorageProviderHardlinkPolicy.None;
            storageProviderSyncRootInfo.Context =
                CryptographicBuffer.ConvertStringToBinary(SYNC_ROOT_CONTEXT, BinaryStringEncoding.Utf8);
            // Mirror roots get AppConstants.RECYCLE_BIN_URL as their recycle-bin link; all other
            // roots set ShowSiblingsAsGroup instead.
            if (isMirror)
                storageProviderSyncRootInfo.RecycleBinUri = new Uri(AppConstants.RECYCLE_BIN_URL);
            else
                storageProviderSyncRootInfo.ShowSiblingsAsGroup = true;

            // Two custom property definitions, ids 1 and 2, are added before Register so they are
            // part of the registration. Their display names are the ShareLink and Device names of
            // KnownStatusUI, converted to strings.
            AddPropertyDefinitionsToSyncRoot(storageProviderSyncRootInfo.StorageProviderItemPropertyDefinitions,
                ($"{KnownStatusUI.ShareLink}"), 1);
            AddPropertyDefinitionsToSyncRoot(storageProviderSyncRootInfo.StorageProviderItemPropertyDefinitions,
                ($"{KnownStatusUI.Device}"), 2);

            _logger.Info($"regsiter sync root, Id: {storageProviderSyncRootInfo.Id}");

            //retry 2 times
            Policy.Handle<Exception>().WaitAndRetry(2, _ => TimeSpan.FromSeconds(3d), (exception, _) =>
                {
                    if (exception is UnauthorizedAccessException)
                    {
                        _logger.Warn($"注册目录 {rootInfo} 出现权限错误，可能由另一个相同路径的同步盘引发。", exception);
                        var existSyncRoot = CloudFileUtils.GetExistingRenleniaSyncRootInfos();
                        var syncroot = existSyncRoot.FirstOrDefault(x => x.SyncRootPath.Equals(rootInfo.SyncRootPath, StringComparison.OrdinalIgnoreCase));
                        if (syncroot != null)
                        {
                            // Uses the overload that takes the CLSID from the found root info, so
                            // this cleanup does not depend on reading TARGET_FOLDER.
                            // RemoveClsidFromRegistry then deletes that root's key.
                            ResetPinStates(syncroot);
                            RemoveClsidFromRegistry(syncroot.SyncRootId);
                        }
                    }
                    else if (exception.HResult == SyncRootRegistrationLostHResult)
                    {
                        _logger.Warn($"目录 {rootInfo} 的同步注册之前已经失效，可能是由于“升级”或某种其他非预期的事件。" + "试图恢复", exception);
                        CloudFileService.TryRevertPlaceholderRecursive(rootInfo.SyncRootPath);
                    }
                    else
                    {
                        _logger.Warn($"注册目录 {rootInfo} 出错。", exception);
                        // Capture().Throw() keeps the original stack trace. Because the throw
                        // escapes Execute, only the two cases above get further attempts.
                        ExceptionDispatchInfo.Capture(exception).Throw();
                    }
                })
                .Execute(() =>
                {
                    _logger.Info($"StorageProviderSyncRootManager.Register {rootInfo}");
                    StorageProviderSyncRootManager.Register(storageProviderSyncRootInfo);
                });

            // Runs only after Register succeeds. Errors inside it are logged and do not reach the
            // caller.
            GenerateAndStartUnpinExe(storageProviderSyncRootInfo.Id, isMirror);

            // Only non-mirror roots have their Copyto and DropHandler entries removed straight
            // after registration.
            if (!isMirror)
            {
                ResetPinStates(storageProviderSyncRootInfo.Id);
            }
        }
        catch (Exception exception)
        {
            _logger.Error($"注册目录出错：{rootInfo.SyncRootPath}", exception);
            throw;
        }
    }

    public static void UnregisterSyncRoot(SyncRootCreateInfoBase rootInfo)
    {
        // Derives the id from rootInfo and hands over to the private overload, which controls the
        // cleanup order.
        UnregisterSyncRoot(rootInfo.GetSyncRootId(), rootInfo.SyncRootPath);
    }

    /// <summary>
    /// 根据 account 卸载同步根目录.
    /// </summary>
    /// <param name="account">账户</param>
    public static void UnregisterSyncRootsOfAccount(string account)
    {
        SyvoNor.Utils.Preconditions.CheckArgument(!string.IsNullOrEmpty(account), "account 不能为空");
        // Root ids ending with the URL-safe Base64 of the account's UTF-8 bytes are treated as
        // this account's. For example, account "a@b" has bytes 61 40 62, which encode to the
        // suffix "YUBi".
        var accountWithBase64 = StringUtils.BytesToURLSafeBase64String(System.Text.Encoding.UTF8.GetBytes(account));
        _logger.Info(
            $"准备清理账户 {account} 对应的同步根目录... URL-safe Base64 编码后SyncRoot ID 的尾部： {accountWithBase64}"
        );
        try
        {
            using RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(SYNC_ROOT_MANAGER);
            if (rootKey == null)
            {
                return;
            }
            foreach (string itemName in rootKey.GetSubKeyNames())
            {
                // This match checks only the suffix, without RENLENIA_SYNCROOT_NAME_PREFIX, so any
                // root id ending with the encoded account is unregistered.
                if (itemName.EndsWith(accountWithBase64))
                {
                    string rootPath = GetRootPathBySyncRootId(itemName);
                    UnregisterSyncRoot(itemName, rootPath);
                }
            }
        }
        catch (Exception e)
        {
            // An exception that escapes the loop ends it, skips the remaining roots and is only
            // logged, so the caller never sees an error.
            _logger.Warn($"卸载账户 {account} 同步根目录出错.", e);
        }
    }

    /// <summary>
    /// 根据 account 获取镜像同步盘的唯一 ClassID.  
    /// </summary>
    /// <param name="account"></param>
    /// <returns></returns>
    public static string GetMirrorSyncRootNamespaceCLSIDOfAccount(string account)
    {
        SyvoNor.Utils.Preconditions.CheckArgument(!string.IsNullOrEmpty(account), "account 不能为空");
        var accountWithBase64 = StringUtils.BytesToURLSafeBase64String(System.Text.Encoding.UTF8.GetBytes(account));
        try
        {
            using RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(SYNC_ROOT_MANAGER);
            if (rootKey == null)
            {
                return string.Empty;
            }
            foreach (string itemName in rootKey.GetSubKeyNames())
            {
                // Matches on both the name prefix and the account suffix, and returns the result
                // for the first match in subkey enumeration order.
                if (itemName.StartsWith(AppConstants.RENLENIA_SYNCROOT_NAME_PREFIX))
                {
                    if (itemName.EndsWith(accountWithBase64))
                    {
                        // This returns null if the matching key has no TARGET_FOLDER value. An
                        // empty string is returned only when the key is missing, nothing matches
                        // or an exception occurs.
                        return ReadNamespaceClsidFromRegistry(itemName);
                    }
                }
            }
        }
        catch (Exception e)
        {
            _logger.Warn($"获取账户 {account} 镜像同步目录对应 ClassID 失败.", e);
        }
        return string.Empty;
    }

    /// <summary>
    /// Unregisters every root whose id starts with RENLENIA_SYNCROOT_NAME_PREFIX. Each root's
    /// folder path is resolved from UserSyncRoots before it is unregistered.
    /// </summary>
    public static void UnregisterAllRenleniaSyncRoots()
    {
        try
        {
            using RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(SYNC_ROOT_MANAGER);
            if (rootKey == null)
            {
                return;
            }
            foreach (string itemName in rootKey.GetSubKeyNames())
            {
                if (itemName.StartsWith(AppConstants.RENLENIA_SYNCROOT_NAME_PREFIX))
                {
                    string rootPath = GetRootPathBySyncRootId(itemName);
                    UnregisterSyncRoot(itemName, rootPath);
                }
            }
        }
        catch (Exception e)
        {
            _logger.Warn($"卸载坚果云同步根目录出错.", e);
        }
    }

    /// <summary>
    /// 从 syncroot 的注册表项中移除 AUMID 信息。
    /// </summary>
    public static bool RemoveAUMIDToSyncRoots(string pkgFamilyName)
    {
        if (!BasicUtils.IsWin11OrGreater)
            return false;
        _logger.Info($"{nameof(RemoveAUMIDToSyncRoots)} 开始执行。");
        try
        {
            if (string.IsNullOrWhiteSpace(pkgFamilyName))
                return false;
            // aumId is only logged. The lambda deletes the SYSTEM_ATTRIBUTE value of each matching
            // root, and passing false means a missing value is not an error.
            var aumId = pkgFamilyName + AppConstants.AUMID_RENLENIASHELL_SUFFIX;
            _logger.Info($"移除SyncRoot的AUMID： {aumId}");
            return RunWithSyncRootRegistry((key, id) =>
            {
                _logger.Info($"RemoveAUMIDToSyncRoots from {id}");
                key?.DeleteValue(AppConstants.SYSTEM_ATTRIBUTE, false);
            }, AppConstants.SYSTEM_ATTRIBUTE);
        }
        catch (Exception ex)
        {
            _logger.Warn($"移除AUMID出错:", ex);
            return false;
        }
    }

    /// <summary>
    /// Runs only when BasicUtils.IsWin10OrGreater is true. It discards the aggregate result, and
    /// any exception from opening SyncRootManager is logged.
    /// </summary>
    public static void AddCopyHookRegSubKeyToSyncRoots()
    {
        if (!BasicUtils.IsWin10OrGreater)
            return;
        _logger.Info($"{nameof(AddCopyHookRegSubKeyToSyncRoots)} 开始执行。");
        try
        {
            _ = RunWithSyncRootRegistry((key, id) =>
            {
                _logger.Info($"AddCopyHookRegSubKeyToSyncRoots to {id}");
                key.SetValue(COPY_HOOK, COPY_HOOK_CLSID, RegistryValueKind.String);
            }, COPY_HOOK);
        }
        catch (Exception ex)
        {
            _logger.Warn("添加CopyHook到SyncRoots出错:", ex);
        }
    }

    /// <summary>
    /// Runs only when BasicUtils.IsWin11OrGreater is true. An existing SHELL_PROPERTY_HANDLER value
    /// is kept as it is, so repeated calls write at most once per root.
    /// </summary>
    public static void AddProviderStatusUIFactoryToSyncRoots()
    {
        if (!BasicUtils.IsWin11OrGreater)
            return;
        _logger.Info($"{nameof(AddProviderStatusUIFactoryToSyncRoots)} 开始执行。");
        try
        {
            bool success = RunWithSyncRootRegistry((key, id) =>
            {
                _logger.Info($"AddProviderStatusUIFactoryToSyncRoots to {id} ");
                if (key != null)
                {
                    if (key.GetValue(SHELL_PROPERTY_HANDLER) == null)
                    {
                        key.SetValue(SHELL_PROPERTY_HANDLER, SHELL_PROPERTY_HANDLER_CLSID, RegistryValueKind.String);
                    }
                }
            }, SHELL_PROPERTY_HANDLER);
        }
        catch (Exception ex)
        {
            _logger.Warn("添加SHELL_PROPERTY_HANDLER到SyncRoots出错:", ex);
        }
    }

    /// <summary>
    /// Opens each subkey whose name starts ordinally with RENLENIA_SYNCROOT_NAME_PREFIX as writable
    /// and passes it to action together with its name. A failure on one root is logged under the
    /// given label, and the loop continues. Returns false if SyncRootManager is missing or any
    /// action threw, and true when no root matched at all.
    /// </summary>
    private static bool RunWithSyncRootRegistry(Action<RegistryKey, string> action, string methodName)
    {
        var allSucceeded = true;
        using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(SYNC_ROOT_MANAGER))
        {
            if (rootKey == null)
            {
                return false;
            }
            foreach (string itemName in rootKey.GetSubKeyNames())
            {
                if (itemName.StartsWith(AppConstants.RENLENIA_SYNCROOT_NAME_PREFIX, StringComparison.Ordinal))
                {
                    try
                    {
                        using var itemKey = rootKey?.OpenSubKey(itemName, true);
                        // A subkey that cannot be opened is skipped without affecting the result.
                        if (itemKey == null)
                        {
                            continue;
                        }
                        action(itemKey, itemName);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn($"{methodName} to {itemName} failed.", e);
                        allSucceeded = false;
                    }
                }
            }
        }
        return allSucceeded;
    }

    /// <summary>
    /// 连接到同步根目录，以便接收云文件筛选器 API 的回调。 
    /// </summary>
    /// <param name="syncRootPath"></param>
    /// <param name="sandboxId"></param>
    /// <param name="callbackTable"></param>
    /// <returns></returns>
    public static long ConnectSyncRootCallbacks(string syncRootPath, long sandboxId,
        CfApi.CF_CALLBACK_REGISTRATION[] callbackTable)
    {
        // Stays empty if the status query below fails. It is then passed unchanged into
        // SyncRootConnectionException.
        string providerName = string.Empty;
        try
        {
            // The status query only produces log output. A status other than Disconnected or
            // Terminated is logged as a reconnect, and a failure here is logged without stopping
            // the connect.
            var standardInfo = GetSyncRootStandardInfo(syncRootPath);
            providerName = standardInfo.ProviderName;
            if (standardInfo.ProviderStatus != CfApi.CF_SYNC_PROVIDER_STATUS.Disconnected && standardInfo.ProviderStatus != CfApi.CF_SYNC_PROVIDER_STATUS.Terminated)
            {
                _logger.Info($"Sync root {syncRootPath} 正在重连,Provider Status:" +
                             $"{standardInfo.ProviderStatus},Provider Name:{providerName}");
            }
        }
        catch (Exception e)
        {
            _logger.Info($"获取 syncRootPath :{syncRootPath} 时出错。", e);
        }

        // CfConnectSyncRoot writes the connection key here. Callers keep it for
        // DisconnectSyncRoot, which ignores keys of zero or less.
        long connectionKeyVal = 0;
        // Asks for process info and full file paths in callbacks. BlockSelfImplicitHydration keeps
        // this process's own file access from triggering hydration. No callback context is passed.
        int ret = CfApi.CfConnectSyncRoot(syncRootPath, callbackTable, IntPtr.Zero,
            CfApi.CF_CONNECT_FLAGS.RequireProcessInfo
            | CfApi.CF_CONNECT_FLAGS.RequireFullFilePath
            | CfApi.CF_CONNECT_FLAGS.BlockSelfImplicitHydration,
            ref connectionKeyVal);
        // Any nonzero return becomes a SyncRootConnectionException that carries the path,
        // sandboxId, the code and the provider name.
        if (ret != 0)
        {
            _logger.Warn($"还未注册SyncRoot:{syncRootPath},或者其他进程已经连接到SyncRoot:{HResultUtils.GetErrorMessageFromHResult(ret)} ,connection key {connectionKeyVal}");
            throw new SyncRootConnectionException(syncRootPath, sandboxId, $"未注册SyncRoot或者其他进程已经连接到SyncRoot:{syncRootPath}", ret, providerName);
        }
        _logger.Info($"connect {syncRootPath} succeed connection key {connectionKeyVal}");
        return connectionKeyVal;
    }

    public static void DisconnectSyncRoot(long connectionKey)
    {
        // Zero or negative keys are never passed to CfDisconnectSyncRoot. A nonzero result from
        // that call is logged, not thrown.
        if (connectionKey <= 0)
        {
            _logger.Warn($"Connection key {connectionKey} 无效,无需 CfDisconnectSyncRoot");
            return;
        }
        int ret = CfApi.CfDisconnectSyncRoot(connectionKey);
        if (ret != 0)
        {
            _logger.Warn($"没有任何进程连接到syncRootPath:{connectionKey}。TODO:CfUnregisterSyncRoot 卸载?{HResultUtils.GetErrorMessageFromHResult(ret)}");
            return;
        }
        _logger.Warn($"CfDisconnectSyncRoot 成功: Connection key {connectionKey}");
    }

    public static void PinToNamespaceTree(SyncRootCreateInfoBase syncRootInfo)
    {
        // Sets the root's namespace CLSID pinned flag to 1; HideFromNamespaceTree sets it to 0
        // through the same helper.
        RemoveOrPinToNamespaceTree(syncRootInfo, true);
    }

    public static void HideFromNamespaceTree(SyncRootCreateInfoBase syncRootInfo)
    {
        RemoveOrPinToNamespaceTree(syncRootInfo, false);
    }

    /// <summary>
    /// Blank paths throw ArgumentNullException before any lock is taken. The query runs in
    /// RWLock.RunWithReadLock, keyed by the path, and DisableSyncRootOnDemandPopulation uses
    /// RunWithWriteLock with the same key.
    /// </summary>
    public static CfApi.CF_SYNC_ROOT_STANDARD_INFO GetSyncRootStandardInfo(string syncRootPath)
    {
        if (string.IsNullOrWhiteSpace(syncRootPath))
        {
            throw new ArgumentNullException(nameof(syncRootPath));
        }
        return RWLock.RunWithReadLock(syncRootPath, () =>
            {
                // The buffer is exactly the marshalled size of the struct. PtrToStructure copies
                // it into a managed value before finally frees the memory.
                var standardInfoSize =
                    Marshal.SizeOf(typeof(CfApi.CF_SYNC_ROOT_STANDARD_INFO));
                var standardInfoPtr =
                    Marshal.AllocHGlobal(standardInfoSize);
                try
                {
                    var hResult = CfApi.CfGetSyncRootInfoByPath(syncRootPath,
                        CfApi.CF_SYNC_ROOT_INFO_CLASS.Standard,
                        standardInfoPtr, (uint)standardInfoSize,
                        out var returnedLength);
                    // A nonzero HRESULT is logged and thrown as a plain Exception that names the
                    // path and the message.
                    if (hResult != 0)
                    {
                        var errorMessage = HResultUtils.GetErrorMessageFromHResult(hResult);
                        _logger.Error($"获取syncroot standard info时出错:" + errorMessage);
                        throw new Exception($"获取syncroot standard info时出错,路径：{syncRootPath},错误：{errorMessage}");
                    }

                    var standardInfo =
                        (CfApi.CF_SYNC_ROOT_STANDARD_INFO)Marshal.PtrToStructure(standardInfoPtr,
                            typeof(CfApi.CF_SYNC_ROOT_STANDARD_INFO));
                    return standardInfo;
                }
                finally
                {
                    Marshal.FreeHGlobal(standardInfoPtr);
                }
            }
        );
    }

    /// <summary>
    /// 清除 user-mode sync engine 的按需填充标志，使同步引擎进入完整填充模式。
    /// </summary>
    /// <param name="syncRootPath"></param>
    public static bool DisableSyncRootOnDemandPopulation(string syncRootPath)
    {
        // Returns false if the opened handle is invalid or CfUpdatePlaceholder returns nonzero.
        // Otherwise it returns true, which means the root is marked in sync with on-demand
        // population turned off.
        return RWLock.RunWithWriteLock(syncRootPath, () =>
            {
                // 以可写模式打开文件以更新按需填充属性
                using var syncFileSafeHandle = new CloudFileSafeFileHandle(syncRootPath, FileShare.None);
                if (syncFileSafeHandle.IsInvalid)
                {
                    _logger.Warn($"打开 syncroot 目录 {syncRootPath} 失败，DisableSyncRootOnDemandPopulation 已忽略。");
                    return false;
                }
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug($"DisableSyncRootOnDemandPopulation: {syncRootPath}");
                }

                // An empty metadata struct is passed, and the null range array with count 0 means
                // no ranges are dehydrated.
                CfApi.CF_FS_METADATA info = new CfApi.CF_FS_METADATA();

                // The identity blob is the 8 zero bytes of 0L. blobSize is 1 × 8 = 8, which passes
                // the 520-byte check.
                byte[] dataBuffer = BitConverter.GetBytes(0L);
                uint blobSize = (uint)(Marshal.SizeOf(typeof(byte)) * dataBuffer.Length);
                SyvoNor.Utils.Preconditions.CheckState(blobSize <= 520, "identity blob 长度超出限制");

                IntPtr identityBlobPtr = Marshal.AllocHGlobal((int)blobSize);
                CfApi.CF_UPDATE_FLAGS cfUpdateFlags = CfApi.CF_UPDATE_FLAGS.MarkInSync |
                                                CfApi.CF_UPDATE_FLAGS.DisableOnDemandPopulation;
                try
                {
                    Marshal.Copy(dataBuffer, 0, identityBlobPtr, dataBuffer.Length);
                    long usn = 0;
                    int hResult = CfApi.CfUpdatePlaceholder(syncFileSafeHandle.GetWin32Handle(), ref info,
                        identityBlobPtr, blobSize, null, 0, cfUpdateFlags, ref usn, IntPtr.Zero);
                    if (hResult != 0)
                    {
                        var errorMessage = HResultUtils.GetErrorMessageFromHResult(hResult);
                        _logger.Error($"更新syncroot时出错:CfUpdatePlaceholder failed {errorMessage},path:{syncRootPath}");
                        return false;
                    }
                    return true;
                }
                finally
                {
                    // Freed in finally, so the unmanaged blob is released whether the update
                    // returns true or false, or throws.
                    Marshal.FreeHGlobal(identityBlobPtr);
                }
            }
        );
    }

    private static string GetRootPathBySyncRootId(string accountSyncRootId)
    {
        // Splits the id on '!' and uses the second segment as the value name under that root's
        // UserSyncRoots subkey; for example, id "A!B!C" reads value "B". An id without '!' throws
        // IndexOutOfRangeException.
        var parserFolds = accountSyncRootId.Split('!');
        var rootPathKey = parserFolds[1];
        using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(SYNC_ROOT_MANAGER))
        {
            using RegistryKey paraKey = rootKey?.OpenSubKey(accountSyncRootId + @"\UserSyncRoots");
            // Returns null if the key or the value is missing.
            return paraKey?.GetValue(rootPathKey)?.ToString();
        }
    }

    /// <summary>
    /// Returns the root's TARGET_FOLDER value as a string. The result is null when the key or value
    /// is absent and empty on an exception, so callers test with IsNullOrWhiteSpace to cover both.
    /// </summary>
    private static string ReadNamespaceClsidFromRegistry(string accountSyncRootId)
    {
        try
        {
            var syncRootKeyPath = Path.Combine(SYNC_ROOT_MANAGER, accountSyncRootId);
            RegistryKey syncRootKey = Registry.LocalMachine.OpenSubKey(syncRootKeyPath);
            using (syncRootKey)
            {
                return syncRootKey?.GetValue(AppConstants.TARGET_FOLDER)?.ToString();
            }
        }
        catch (Exception e)
        {
            _logger.Warn("获取镜像文件夹出错.", e);
            return string.Empty;
        }
    }

    /// <summary>
    /// Writes 1 or 0 as the SYSTEM_ISPINNED DWORD under HKCU Software\Classes\CLSID\&lt;clsid&gt;
    /// in the given view. A blank clsid or a missing key does nothing, so no key is ever created
    /// here.
    /// </summary>
    private static void WriteBoolToClassRegKey(string clsid, bool toPin, RegistryView view)
    {
        if (string.IsNullOrWhiteSpace(clsid))
            return;
        using var regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view);
        using RegistryKey nameSpace = regKey.OpenSubKey(Path.Combine(@"Software\Classes\CLSID", clsid),
            true);
        if (nameSpace == null)
            return;
        nameSpace.SetValue(AppConstants.SYSTEM_ISPINNED, toPin ? 1 : 0, RegistryValueKind.DWord);
    }

    /// <summary>
    /// 将同步目录加入或者移除 explorer 的导航窗格。
    /// </summary>
    private static void RemoveOrPinToNamespaceTree(SyncRootCreateInfoBase syncRootInfo, bool toPin)
    {
        // Event ids for SHChangeNotify. An association-change notice is sent first, then an
        // update-directory notice for the desktop item when its ID list can be parsed.
        const uint SHCNE_ASSOCCHANGED = 0x08000000;
        const uint SHCNE_UPDATEDIR = 0x00001000;
        const uint NOTIFY_FLAGS = 0x2000;
        IntPtr tempPtr = IntPtr.Zero;
        try
        {
            var namespaceClsid = ReadNamespaceClsidFromRegistry(syncRootInfo.GetSyncRootId());
            // Without a CLSID there is nothing to flag, and no notification is sent.
            if (string.IsNullOrWhiteSpace(namespaceClsid))
                return;
            if (Environment.Is64BitOperatingSystem)
            {
                //Windows explorer 64bit
                WriteBoolToClassRegKey(namespaceClsid, toPin, RegistryView.Registry64);
                //Windows explorer 32bit
                WriteBoolToClassRegKey(namespaceClsid, toPin, RegistryView.Registry32);
            }
            else
            {
                WriteBoolToClassRegKey(namespaceClsid, toPin, RegistryView.Default);
            }
            ShellNativeMethods.SHChangeNotify(SHCNE_ASSOCCHANGED, NOTIFY_FLAGS, IntPtr.Zero, IntPtr.Zero);
            // The ID list parsed from the desktop folder path is used only if it is nonzero.
            // finally frees it with FreeCoTaskMem, which is a no-op when tempPtr is still zero.
            ShellNativeMethods.SHParseDisplayName(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), IntPtr.Zero, out tempPtr,
                0, out var _);
            if (tempPtr != IntPtr.Zero)
            {
                ShellNativeMethods.SHChangeNotify(SHCNE_UPDATEDIR, NOTIFY_FLAGS, tempPtr, IntPtr.Zero);
            }
        }
        catch (Exception e)
        {
            _logger.Warn(toPin ? "添加到“快速访问”出错" : ("把" +
                                           $"{string.Format("{0}移除快速访问出错.", syncRootInfo)}"), e);
        }
        finally
        {
            Marshal.FreeCoTaskMem(tempPtr);
        }
    }

    /// <summary>
    /// Fills the embedded kill-explorer.cs with the id, each backslash doubled, and with 98 for
    /// mirror roots or 610 otherwise, then writes it to a temp file. It starts TOOL_NAME from this
    /// assembly's folder with that file as the -i argument, through the maintenance service with
    /// UAC fallback. Errors are logged, and finally deletes the temp file.
    /// </summary>
    private static void GenerateAndStartUnpinExe(string accountSyncRootId, bool isMirrorSyncRoot)
    {
        var resultPinScriptPath = Path.GetTempFileName();
        try
        {
            var exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), TOOL_NAME);
            var exeContent = GetExternalAppFromEmbeddedResource("kill-explorer.cs").Replace(ACCOUNT_SYNCROOT_ID,
                    accountSyncRootId.Replace(@"\", @"\\"))
                .Replace(NAMESPACE_MARK, (isMirrorSyncRoot ? 98 : 610).ToString());
            File.WriteAllText(resultPinScriptPath, exeContent);
            var argument = "-i \"" + resultPinScriptPath + "\"";
            List<string> args = new List<string>() { "-target:exe", "-optimize", exePath, argument };
            var isSucceeded = ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(
                exePath, args.ToArray(), argument);
        }
        catch (Exception e)
        {
            _logger.Warn($"腾讯电脑管家，360清理大师，CCleaner等都会清除Public下的文件. {accountSyncRootId}", e);
        }
        finally
        {
            IOUtils.DeleteFileQuietly(resultPinScriptPath);
        }
    }

    private static string GetExternalAppFromEmbeddedResource(string fileName)
    {
        // 获取程序集并列出清单中嵌入的所有资源
        var assembly = Assembly.GetExecutingAssembly();
        // Single throws if no resource name or more than one ends with fileName.
        var resourceName =
            assembly.GetManifestResourceNames().Single(str => str.EndsWith(fileName));
        using var stream = assembly.GetManifestResourceStream(resourceName);
        using var reader = new StreamReader(stream);

        // Reads the whole resource as text with StreamReader's default encoding detection.
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Per-user entries are cleared before StorageProviderSyncRootManager.Unregister because both
    /// helpers read TARGET_FOLDER from the root's SyncRootManager key, which finally later deletes.
    /// </summary>
    private static void UnregisterSyncRoot(string accountSyncRootId, string accountRootPath)
    {
        try
        {
            _logger.Info($"uninstall sync root {accountSyncRootId}");
            ResetPinStates(accountSyncRootId);
            ResetShellPropertyFactoryCLSIDKey(accountSyncRootId);
            SearchIndexUtils.RemovePathFromSystemSearchIndex(accountRootPath);
            StorageProviderSyncRootManager.Unregister(accountSyncRootId);
            return;
        }
        catch (Exception e)
        {
            _logger.Warn("卸载 SyncRoots 出错。" + Environment.NewLine + "注册ID " + accountSyncRootId + "," + Environment.NewLine + "同步文件夹 " + accountRootPath,
                e);
            // This fallback is tried only when some earlier step threw. Its own failure is only
            // logged.
            int ret = CfApi.CfUnregisterSyncRoot(accountRootPath);
            if (0 != ret)
                _logger.Warn($"CfApi.CfUnregisterSyncRoot出错: {HResultUtils.GetErrorMessageFromHResult(ret)}");
        }
        finally
        {
            // Runs on both the success and the failure path, deleting the root's registry key tree
            // if it is still present.
            RemoveClsidFromRegistry(accountSyncRootId);
        }
    }

    /// <summary>
    /// 删除同步根目录的注册表项。
    /// </summary>
    /// <param name="accountSyncRootId"></param>
    private static void RemoveClsidFromRegistry(string accountSyncRootId)
    {
        if (string.IsNullOrWhiteSpace(accountSyncRootId))
        {
            return;
        }
        try
        {
            using var subKey = Registry.LocalMachine.OpenSubKey(
                SYNC_ROOT_MANAGER, true);
            if (subKey == null)
            {
                return;
            }
            _logger.Info($"RemoveClsidFromRegistry {accountSyncRootId}.");
            subKey.DeleteSubKeyTree(accountSyncRootId, false);
        }
        catch (UnauthorizedAccessException e)
        {
            _logger.Warn($"缺少对注册表项的访问权限: {accountSyncRootId}", e);
            RemoveSyncRootKeyWithElevation(accountSyncRootId);
        }
        catch (Exception e)
        {
            _logger.Warn($"从注册表中移除时出错，已忽略: {accountSyncRootId}", e);
        }
    }

    /// <summary>
    /// Starts WACTH_RENLENIA_IN_EXPLORER_TOOL from the install directory with a clsid command and
    /// the quoted id, through the maintenance service with UAC fallback. dirKey is passed as the
    /// separate argument string, and exceptions are only logged.
    /// </summary>
    private static void RemoveSyncRootKeyWithElevation(string accountSyncRootId)
    {
        if (string.IsNullOrWhiteSpace(accountSyncRootId))
        {
            return;
        }
        _logger.Info($"通过维护服务移除注册表项: {accountSyncRootId}");
        try
        {
            var toolPath =
                Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, WACTH_RENLENIA_IN_EXPLORER_TOOL);
            var dirKey = "-c \"" + accountSyncRootId + "\"";
            string[] args = new[] { "-target:exe", "-optimize", toolPath, "clsid", "\"" + accountSyncRootId + "\"" };
            bool isSucceeded = ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(toolPath,
                args,
                dirKey);
        }
        catch (Exception e)
        {
            _logger.Warn($"通过维护服务移除注册表项失败: {accountSyncRootId}", e);
        }
    }

    /// <summary>
    /// 把syncroot从探索器边栏移除，把同步根目录从 "在此电脑" 中移除
    /// </summary>
    /// <param name="accountSyncRootId"></param>
    private static void ResetPinStates(string accountSyncRootId)
    {
        string syncRootClassId = ReadNamespaceClsidFromRegistry(accountSyncRootId);
        if (string.IsNullOrWhiteSpace(syncRootClassId))
        {
            return;
        }
        _logger.Info($"ResetPinStates: {accountSyncRootId}, CLSID: {syncRootClassId}");
        var userSid = accountSyncRootId.Split('!')[1];
        if (Environment.Is64BitOperatingSystem)
        {
            //Windows explorer 64bit
            RemoveNamespaceEntries(userSid, syncRootClassId, RegistryView.Registry64);
            //Windows explorer 32bit
            RemoveNamespaceEntries(userSid, syncRootClassId, RegistryView.Registry32);
            return;
        }
        RemoveNamespaceEntries(userSid, syncRootClassId, RegistryView.Default);
    }

    /// <summary>
    /// Takes the CLSID from the root info instead of the registry. The id must still contain '!' or
    /// Split(...)[1] throws.
    /// </summary>
    private static void ResetPinStates(CloudFileUtils.EvroTorRootInfo syncRootInfo)
    {
        string syncRootClassId = syncRootInfo.NamespaceCLSID;
        if (string.IsNullOrWhiteSpace(syncRootClassId))
        {
            return;
        }
        var userSid = syncRootInfo.SyncRootId.Split('!')[1];
        if (Environment.Is64BitOperatingSystem)
        {
            RemoveNamespaceEntries(userSid, syncRootClassId, RegistryView.Registry64);
            RemoveNamespaceEntries(userSid, syncRootClassId, RegistryView.Registry32);
            return;
        }
        RemoveNamespaceEntries(userSid, syncRootClassId, RegistryView.Default);
    }

    /// <summary>
    /// Under HKEY_USERS\&lt;sid&gt;, deletes the CLSID subtree of
    /// ShellEx\ContextMenuHandlers\Copyto and then the CLSID-named value of ShellEx\DropHandler.
    /// Missing keys or values are skipped. A single catch covers both steps, so an error in the
    /// first step skips the second.
    /// </summary>
    private static void RemoveNamespaceEntries(
        string userSid, string syncRootClassId, RegistryView registryView)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(syncRootClassId))
            {
                return;
            }
            using var regKey = RegistryKey.OpenBaseKey(RegistryHive.Users, registryView);
            using (RegistryKey syncRootKey = regKey.OpenSubKey(userSid +
                       @"\ShellEx\ContextMenuHandlers\Copyto", true))
            {
                syncRootKey?.DeleteSubKeyTree(syncRootClassId, false);
            }
            using (RegistryKey disableProcessIsolationKey = regKey.OpenSubKey(
               userSid + @"\ShellEx\DropHandler",
               true))
            {
                disableProcessIsolationKey?.DeleteValue(syncRootClassId, false);
            }
        }
        catch (Exception e)
        {
            _logger.Warn("ResetPinStates 失败.", e);
        }
    }

    /// <summary>
    /// 清除同步根目录在各用户注册表中的属性处理程序 CLSID 键。
    /// </summary>
    /// <param name="accountSyncRootId">SyncRoot 的账户标识</param>
    private static void ResetShellPropertyFactoryCLSIDKey(string accountSyncRootId)
    {
        string syncRootClassId = ReadNamespaceClsidFromRegistry(accountSyncRootId);
        if (string.IsNullOrWhiteSpace(syncRootClassId))
        {
            return;
        }

        // Uses the same '!' segment as ResetPinStates as the user hive name. The method returns
        // early if the CLSID cannot be read.
        var userSid = accountSyncRootId.Split('!')[1];
        if (Environment.Is64BitOperatingSystem)
        {
            //Windows explorer 64bit
            RemoveStorageProviderStatusUIFactory(userSid, syncRootClassId, RegistryView.Registry64);
            //Windows explorer 32bit
            RemoveStorageProviderStatusUIFactory(userSid, syncRootClassId, RegistryView.Registry32);
        }
        else
        {
            RemoveStorageProviderStatusUIFactory(userSid, syncRootClassId, RegistryView.Default);
        }
    }

    /// <summary>
    /// Deletes HKEY_USERS\&lt;sid&gt;\shellex\PropertyHandler\&lt;clsid&gt; and its subtree in the
    /// given view. A missing parent or subkey is not an error, and other failures are logged.
    /// </summary>
    private static void RemoveStorageProviderStatusUIFactory(
        string userSid,
        string syncRootClassId,
        RegistryView registryView)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(syncRootClassId))
            {
                return;
            }

            using var regKey = RegistryKey.OpenBaseKey(RegistryHive.Users, registryView);
            using RegistryKey syncRootKey = regKey.OpenSubKey(userSid + @"\shellex\PropertyHandler",
                true);
            if (syncRootKey == null)
            {
                return;
            }
            syncRootKey.DeleteSubKeyTree(syncRootClassId, false);
        }
        catch (Exception e)
        {
            _logger.Warn(
                $"Remove {syncRootClassId} from {registryView} 失败。",
                e);
        }
    }

    /// <summary>
    /// Appends one definition with the given id and display text to the collection, which
    /// RegisterAsync then passes to the platform as part of the registration info.
    /// </summary>
    private static void AddPropertyDefinitionsToSyncRoot(ICollection<StorageProviderItemPropertyDefinition> Properties,
        string displayText,
        int propertyId)
    {
        var factoryAppKnownStatusUI = new StorageProviderItemPropertyDefinition();
        factoryAppKnownStatusUI.DisplayNameResource = displayText;
        factoryAppKnownStatusUI.Id = propertyId;
        Properties.Add(factoryAppKnownStatusUI);
    }
}
