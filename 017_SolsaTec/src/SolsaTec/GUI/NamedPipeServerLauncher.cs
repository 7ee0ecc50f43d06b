/*
 * Creates the application's named-pipe servers and connects their incoming requests to UI dialogs,
 * sandbox lookups and cloud-file pin changes. The constructor stores the callback wrapper, its WPF
 * controller and the operation object, and each Start method then builds one server, attaches
 * handlers and calls Start. The context menu, driver event, badge, status, copy hook and static
 * NorleRio starters skip creation once their field is set. The external interface, Outlook add-in
 * and namespace-extension starters build a new server on every call. Slow handlers, such as
 * pinning, unpinning and share-link creation, run on thread-pool tasks and log their own failures.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Downstream;
using GrpcDotNetNamedPipes;
using log4net;
using Renlenia.Common;
using Renlenia.StorageProvider;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.NamedPipeClient;
using SolsaTec.NamedPipeServerImpl;
using SolsaTec.Placeholder;
using SyvoNor.Utils;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

using SyncFolderWizardMode = SolsaTec.GUI.SyncFolderWizardForm.SyncFolderWizardMode;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Keeps one field per long-lived server so its Start method can tell whether it already ran;
    /// the Outlook add-in and namespace-extension servers are not stored.
    /// </summary>
    public class NamedPipeServerLauncher
    {
        private readonly UiCallbackWrapper _uiCallbackWrapper;
        private readonly IWpfController _wpfController;
        private readonly RenleniaOperation _operation;
        private ExternalInterfaceServer _extInterfaceServer;
        private ContextMenuPipeServer _menuItemServer;
        /// <summary>
        /// Read and written only inside the lock in StartDriverEventPipeServer.
        /// </summary>
        private DriverEventPipeServer _driverEventPipeServer = null;
        /// <summary>
        /// Static, so every launcher instance in the process shares one NorleRio server and
        /// StartNorleRioPipeServer starts it at most once per process.
        /// </summary>
        private static NorleRioNamedPipeServer _norleRioServer;
        private NamedPipeServer _badgePipeServer;
        /// <summary>
        /// Name under which StartBadgePipeServer creates the gRPC named-pipe server.
        /// </summary>
        private const string BadgePipeName = "BadgeGrpcNamedPipe.BadgeToRenleniaV3";
        private StatusPipeServer _providerStatusUIPipeServer;
        private CopyHookPipeServer _copyHookPipeServer;

        /// <summary>
        /// The controller is copied from the wrapper here, while GetWpfController reads the
        /// wrapper's property again each time it is called.
        /// </summary>
        public NamedPipeServerLauncher(UiCallbackWrapper uiCallbackWrapper, RenleniaOperation operation)
        {
            this._uiCallbackWrapper = uiCallbackWrapper;

            this._wpfController = uiCallbackWrapper.WpfController;
            this._operation = operation;
        }

        #region ServerMaintainer

        private static readonly ILog logger = LogManager.GetLogger(typeof(NamedPipeServerLauncher));

        /// <summary>
        /// 开启外部接口服务
        /// </summary>
        public void StartExternalInterfaceServer()
        {
            // The server receives a delegate instead of a controller instance, so it gets whatever
            // controller the wrapper holds when a request is handled.
            _extInterfaceServer = new ExternalInterfaceServer(() => this.GetWpfController());

            // All handlers are attached before Start is called at the end of the method.
            _extInterfaceServer.RequestShowAppMessageBoxEvent += _uiCallbackWrapper.ShowMainWindow;
            _extInterfaceServer.OpenSyncShortcutEvent
                += _operation.OpenEvroTorShortcut;
            _extInterfaceServer.OpenCustomUrlEvent
                += _operation.OpenCustomUrl;
            _extInterfaceServer.OpenBookmarkEvent
                += this._openBookmark;
            _extInterfaceServer.ShowUploadingProgressEvent
                += this._showUploadingProgress;
            _extInterfaceServer.OpenNorleRioFileEventAsync += OpenNorleRioBookmarkFile;

            _extInterfaceServer.Start();
        }

        /// <summary>
        /// Reads a bookmark file as JSON and opens its target. If the local sandbox loads and the
        /// user has read rights, the item is shown in Explorer; otherwise the web browse page is
        /// opened. Any failure puts text in message, and the finally block then asks whether to
        /// delete the bookmark file.
        /// </summary>
        private void _openBookmark(string bookmarkPath)
        {
            // This check runs before the try, so a path with the wrong extension never reaches the
            // delete-bookmark prompt in finally.
            Preconditions.CheckArgument(bookmarkPath.ToUpper().EndsWith(GlobalConfig.NSLINK_EXT));

            // An empty message means success, and the finally block shows nothing in that case.
            var message = string.Empty;
            try 
            {
                var bookmark = JsonUtils.DeserializeObject<NsLinkModel>(File.ReadAllText(bookmarkPath));
                if (bookmark == null || !bookmark.IsValid())
                {
                    logger.Info($"Bookmark {bookmark} was not valid or empty");
                    message = StringResources.INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE;
                    // Returning inside the try still runs finally, which shows the prompt because
                    // message is now set.
                    return;
                }

                var sandboxInfo = SandboxInfoManager.Instance.GetSandboxInfo(bookmark.SndId);
                if (sandboxInfo == null)
                {
                    logger.Info($"Cannot find sandbox info, {bookmark.SndId}");
                    message = StringResources.INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE;
                    return;
                }

                // If loading does not produce a local Sandbox, the else branch builds the browse
                // URL from the sandbox id and magic instead of from a resolved path.
                sandboxInfo.LoadLocalSandbox();
                if (sandboxInfo.Sandbox != null)
                {
                    var path = RenleniaPath.FromRenleniaPath(sandboxInfo.Sandbox, bookmark.NsPath);
                    var sandboxContext = SandboxRegistry.SandboxRegistry.GetSandboxContext(bookmark.SndId);
                    // If the context is missing or not fully initialised, the method returns with
                    // message still empty, so nothing opens and no prompt appears.
                    if (sandboxContext is not { InitFinished: true })
                    {
                        return;
                    }
                    var pathCaps = sandboxContext.GetPathCaps(path);
                    var hasRead = SandboxACL.HasReadCap(pathCaps);
                    if (hasRead)
                    {
                        // Selects the item if it exists and falls back to its folder. A false
                        // result adds the item's name to the error text.
                        var success = ShellHelper.OpenPathInExplorer(
                            absolutePath: path.ToAbsolutePath(),
                            shouldOnlySelectIfExists: true,
                            shouldFallbackToFolder: true);
                        if (!success)
                        {
                            message = StringResources.INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE + Environment.NewLine + path.GetName();
                        }
                    }
                    else
                    {
                        // Without read rights the item opens in the browser through an auto-login
                        // URL instead of in Explorer.
                        var nsUrl = WebUrlHelper.GetBrowseFileUrl(path);
                        WebUrlHelper.OpenNSUrlWithAutoLogin(nsUrl);
                    }
                }
                else
                {
                    var nsUrl = WebUrlHelper.GetBrowseFileUrl(
                        sandboxInfo.SandboxId,
                        sandboxInfo.SandboxMagic,
                        bookmark.NsPath);
                    WebUrlHelper.OpenNSUrlWithAutoLogin(nsUrl);
                }               
            }
            catch (Exception ex)
            {
                // Exceptions from reading, parsing or opening add their message to the prompt
                // text, so the user can still choose to delete the bookmark.
                logger.Warn("Parse bookmark file or open the referenced file or directory error", ex);
                message = StringResources.INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE + Environment.NewLine + ex.Message;
            }
            finally
            {
                if (!string.IsNullOrEmpty(message))
                {
                    var result = _wpfController.ShowMessageBox(message + Environment.NewLine + Environment.NewLine +
                                                               StringResources.DO_YOU_WANT_TO_DELETE_BOOKMARK,
                                                               StringResources.PROBLEM_WITH_BOOKMARK,
                                                               MessageBoxButton.YesNo, MessageLevel.QUESTION);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Runs only when the user answers Yes.
                        IOUtils.DeleteFileQuietly(bookmarkPath);
                    }
                }
            }
        }

        private void _showUploadingProgress(string renleniaPath)
        {
            _wpfController.ShowUploadingProgressDialog(renleniaPath);
        }

        private void OpenNorleRioBookmarkFile(string yyfilePath)
        {
            _wpfController.OpenNorleRioFile(yyfilePath);
        }

        /// <summary>
        /// Async void, so every exception must be caught here. The path is resolved against the
        /// current sandbox, and CreateShortcut runs on the thread pool before the dialog gets its
        /// result.
        /// </summary>
        private async void _newShareByParam(object requester, string renleniaPath)
        {
            try
            {
                var path = RenleniaPath.FromRenleniaPath(ApplicationContext.Current.CurrentSandbox, renleniaPath);
                var createShortcutBean = await Task.Run(() =>
                {
                    var bean = ApiEndpoints.CreateShortcut(path.Sandbox.Identifier, path.ToRenleniaPath());
                    return bean;
                });
                _uiCallbackWrapper.AsyncShowGetShareLinkDialog(createShortcutBean);
            }
            catch (Exception ex)
            {
                logger.Warn($"_newShareByParam failed: {renleniaPath}", ex);
            }
        }

        #endregion ServerMaintainer

        #region StartServers

        public void StartContextMenuServer()
        {
            // A second call returns at once, so handlers are never attached twice.
            if (_menuItemServer != null)
            {
                return;
            }
            _menuItemServer = new ContextMenuPipeServer(_wpfController);
            _menuItemServer.ItemCommand33 += (requester, filename) =>
            {
                // Files whose parent belongs to no registered sandbox are ignored.
                var ctx = SandboxRegistry.SandboxRegistry.GetSandboxContextByParent(filename);
                if (ctx == null)
                {
                    return;
                }
                var path = RenleniaPath.FromAbsolutePath(ctx.Name, filename);
                _uiCallbackWrapper.AsyncShowGetShareLinkDialog(path);
            };
            _menuItemServer.ItemCommand36 += (requester, filename) =>
            {
                _uiCallbackWrapper.AsyncShowBasicInfoDialog(filename);
            };
            _menuItemServer.ItemCommand35 += (requester, filename) =>
            {
                _operation.InviteFriends(filename);
            };
            _menuItemServer.ItemCommand34 += (requester, filename) =>
            {
                _uiCallbackWrapper.SyncCreateSyncFolder(filename,
                    SyncFolderWizardMode.CREATE_PRIVATE);
            };
            _menuItemServer.ItemCommand37 += (requester, filename) =>
            {
                // This lookup works on the path itself, while ItemCommand33 looks up by parent.
                var ctx = SandboxRegistry.SandboxRegistry.GetSandboxContextByPath(filename);
                var path = RenleniaPath.FromAbsolutePath(ctx.Name, filename);
                _wpfController.ShowFileHistoriesDialog(path);
            };
            _menuItemServer.ItemCommand38 += (requester, filename) =>
            {
                // A path that is not an existing directory, including one that no longer exists,
                // goes to the file dialog.
                if (Directory.Exists(filename))
                {
                    _wpfController.ShowSingleConflictFolderDialog(filename);
                }
                else
                {
                    _wpfController.ShowSingleConflictFileDialog(filename);
                }
            };
            _menuItemServer.ItemCommand39 += (requester, filename) =>
            {
                _uiCallbackWrapper.ProcessUploadImmediatelyRequest(filename);
            };
            _menuItemServer.ItemCommand40 += this._newShareByParam;
            _menuItemServer.ItemCommand41 += (requester, renleniaPath) =>
            {
                _uiCallbackWrapper.SyncShowFolderRecentUpdatesDialog(renleniaPath);
            };
            _menuItemServer.ItemCommand42 += (requester, localPath) =>
            {
                _uiCallbackWrapper.SyncShowViewSyncErrorsDialog(localPath);
            };
            _menuItemServer.ItemCommand43 += (requester, placeholderFullPath) =>
            {
                logger.Info($"_menuItemServer.MakeOfflineMenuItemClicked {placeholderFullPath}");
                // Fire and forget: the task is never awaited, and _makeOfflineInner catches and
                // logs its own errors.
                var task = Task.Run(() => _makeOfflineInner(placeholderFullPath));
            };
            _menuItemServer.PathsCommand44 += (requester, fileFullPathArray) =>
            {
                logger.Info("_menuItemServer.MakeOfflineMenuItemClickedAsync");
                // One background task handles the paths one after another, so a slow item delays
                // the ones after it.
                var task = Task.Run(() =>
                {
                    foreach (var fileFullPath in fileFullPathArray)
                    {
                        _makeOfflineInner(fileFullPath);
                    }
                });
            };

            _menuItemServer.ItemCommand50 += this._showDiscuss;
            _menuItemServer.ItemCommand48 += (requester, directoryFullPath) =>
            {
                logger.Info($"_menuItemServer.RequestSetSyncFolderMakeOfflineAvailableClicked {directoryFullPath}");
                // Same pattern as ItemCommand43, but it unpins through
                // _setFolderPlaceholderOnline.
                var task = Task.Run(() => _setFolderPlaceholderOnline(directoryFullPath));
            };
            _menuItemServer.PathsCommand49 += (requester, directoryFullPathArray) =>
            {
                logger.Info(
                    "_menuItemServer.RequestSetSyncFolderMakeOfflineAvailableClickedAsync");
                var task = Task.Run(() =>
                {
                    foreach (var directoryFullPath in directoryFullPathArray)
                    {
                        _setFolderPlaceholderOnline(directoryFullPath);
                    }
                });
            };
            
            _menuItemServer.Start();
        }

        /// <summary>
        /// Toggles the pin state of a file or folder. A pinned item is reset to UNSPECIFIED. An
        /// unpinned item is pinned only after a free-space check. Directories also start a walker
        /// process with a hide-offline-icon argument, whatever their pin state.
        /// </summary>
        private void _makeOfflineInner(string placeholderFullPath)
        {
            try
            {
                var attr = File.GetAttributes(placeholderFullPath);
                // Bit 0x80000 of the attributes is taken as the pinned flag; the cast to int
                // allows the mask test.
                var isPinned = ((int)attr & 0x80000) > 0;
                var isDirectory = attr.HasFlag(FileAttributes.Directory);
                if (isDirectory)
                {
                    var startInfo = new ProcessStartInfo()
                    {
                        FileName = DirectoryUtils.PATH_DIR_WALKER_EXE,
                        Arguments = "-t Folder -f " + QuoteArgument(placeholderFullPath) + " -p \"global hide offline icon here\""
                    };                    
                    ProcessUtils.StartProcessAndHandleException(startInfo);
                }

                if (!isPinned)
                {
                    //Pin事件只能在从桌面端应用修改的文件上触发，因此在手动设置文件或文件夹保持在设备上之前，需要在应用层检查一下本地硬盘空间是否充足
                    var availableSpace = DirectoryUtils.GetAvailableSpace(placeholderFullPath);
                    // Space still needed is logical size minus on-disk size. For example, a 10 MB
                    // file with 2 MB already on disk needs 8 MB, and with 8 MB or less free the
                    // pin is refused, because the comparison uses <=.
                    var requiredSpace = isDirectory
                        ? DirectoryUtils.ScanDirSize(placeholderFullPath, false).totalBytes - DirectoryUtils.CalculateDirSize(placeholderFullPath)
                        : IOUtils.GetFileSize(placeholderFullPath) - IOUtils.GetFileOnDiskSize(placeholderFullPath);

                    if (availableSpace <= requiredSpace)
                    {
                        // The first character of the root is the drive letter, so a root of "c:\"
                        // gives 'C' after upper-casing.
                        var drive = Path.GetPathRoot(placeholderFullPath)[0];
                        drive = char.ToUpper(drive);
                        var caption = string.Format(StringResources.SOME_DISK_SPACE_NOT_ENOUGH_MSG, drive);
                        var textMsg = string.Format(StringResources.SOME_DISK_SPACE_NOT_ENOUGH, drive);

                        // Either the cache-cleanup prompt or a plain error notification is shown,
                        // never both. The method then returns without changing the pin.
                        if (PlaceholderCacheCleaner.ShouldManualCleanup(placeholderFullPath))
                        {
                            // no writable space to store meta data of file system, notify user
                            _uiCallbackWrapper.AsyncNotifyManualCleanupPlaceholderCache(placeholderFullPath);
                        }
                        else
                        {
                            _uiCallbackWrapper.AsyncShowNotification(ToolTipIcon.Error, textMsg, caption);
                        }

                        logger.Info($"Disk {drive}: has not enough space to download files");
                        
                        return;
                    }
                }
                
                // Pinned items become UNSPECIFIED and unpinned ones become PINNED, recursively for
                // directories.
                var state = isPinned ? CF_PIN_STATE.UNSPECIFIED : CF_PIN_STATE.PINNED;
                var flag = isDirectory ? CF_SET_PIN_FLAGS.RECURSE : CF_SET_PIN_FLAGS.NONE;
                logger.Info($"set {state} on {placeholderFullPath}");

                // Items that are not yet cloud-file items are first converted to placeholders; if
                // that conversion fails, the pin state is left unchanged.
                if (CloudFileUtils.IsCloudFileItem(placeholderFullPath))
                {
                    CloudFileService.TrySetPinState(placeholderFullPath, state, flag, false);
                }
                else if (CloudFileService.TryConvertToPlaceholder(placeholderFullPath, 0))
                {
                    //If not placeholder before, we should first convert to placeholder then change pin state
                    CloudFileService.TrySetPinState(placeholderFullPath, state, flag, false);
                }
            }
            catch (Exception e)
            {
                logger.Warn($"_makeOfflineInner failed: {placeholderFullPath}", e);
            }
        }

        /// <summary>
        /// Wraps a value in double quotes for the walker's argument string. Each quote gets a
        /// backslash, and backslashes are doubled only where they come before a quote or the
        /// closing quote. For example, a"b becomes "a\"b" and C:\dir\ becomes "C:\dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in value)
            {
                if (c == '\\')
                {
                    // Backslashes are held back because how many to write depends on the next
                    // character.
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // Before a quote the pending backslashes are doubled, plus one more that
                    // escapes the quote itself. For example, \" becomes \\\".
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Before any other character the backslashes are written unchanged.
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Static; uses no instance state. With cloud files enabled it sets UNPINNED, recursively
        /// for directories, converting non-placeholders first. It passes true as the last argument,
        /// where _makeOfflineInner passes false. Otherwise it hands the path to
        /// RewriteToPlaceholderTask. All errors are logged.
        /// </summary>
        private static void _setFolderPlaceholderOnline(string directoryFullPath)
        {
            try
            {
                if (CloudFileUtils.IsCloudFileEnabled)
                {
                    var attr = File.GetAttributes(directoryFullPath);
                    var isDirectory = attr.HasFlag(FileAttributes.Directory);

                    if (CloudFileUtils.IsCloudFileItem(directoryFullPath))
                    {
                        CloudFileService.TrySetPinState(
                            directoryFullPath,
                            CF_PIN_STATE.UNPINNED,
                            isDirectory ? CF_SET_PIN_FLAGS.RECURSE : CF_SET_PIN_FLAGS.NONE,
                            true);
                    }
                    else if (CloudFileService.TryConvertToPlaceholder(directoryFullPath, 0))
                    {
                        //If not placeholder before, we should first convert to placeholder then change pin state
                        CloudFileService.TrySetPinState(
                            directoryFullPath,
                            CF_PIN_STATE.UNPINNED,
                            isDirectory ? CF_SET_PIN_FLAGS.RECURSE : CF_SET_PIN_FLAGS.NONE,
                            true);
                    }
                }
                else
                {
                    RewriteToPlaceholderTask.TryReplaceWithPlaceholder(directoryFullPath);
                }
            }
            catch (Exception e)
            {
                logger.Warn($"_setFolderPlaceholderOnline failed: {directoryFullPath}", e);
            }
        }

        /// <summary>
        /// The feature-flag and team checks run on the calling thread. Link building and opening
        /// run on a background task, where errors appear in a message box.
        /// </summary>
        private void _showDiscuss(object requester, string directoryFullPath)
        {
            logger.Info($"_showDiscuss directoryFullPath: {directoryFullPath}");
            if (FeatureFlags.IsDisabled)
            {
                logger.Info($"_showDiscuss failed: TAM disabled");
                return;
            }

            if (!UserSession.GetCurrentUser().IsInTeam)
            {
                var resultUsr = _wpfController.ShowMessageBox(StringResources.DISCUSS_ONLY_FOR_TEAM_USERS,
                    StringResources.FAILED_TO_OPEN_DISCUSS,
                    MessageBoxButton.OK,
                    MessageLevel.ERROR);
                logger.Info($"_showDiscuss failed: no teams");
                return;
            }

            var task = Task.Run(() =>
            {
                var context = SandboxRegistry.SandboxRegistry.GetSandboxContextByParent(directoryFullPath);
                // Directories whose parent belongs to no sandbox are ignored silently.
                if (context == null)
                {
                    return;
                }
                try
                {
                    var nsUrl = WebUrlHelper.GetAutoLoginUrl(ApiEndpoints.GetDiscussLink(RenleniaPath.FromAbsolutePath(context.Name, directoryFullPath)));
                    var result = WebUrlHelper.OpenWebSiteUrl(nsUrl);
                }
                catch (Exception ex)
                {
                    this._wpfController.ShowMessageBox(ex.Message,
                        StringResources.FAILED_TO_OPEN_DISCUSS,
                        MessageBoxButton.OK,
                        MessageLevel.ERROR);
                    logger.Warn($"user request open disucss of directory {directoryFullPath}, but failed", ex);
                }
            });
        }
        
        /// <summary>
        /// The lock makes create-and-start one step for concurrent callers. It also restarts a
        /// stored server whose IsRunning is false.
        /// </summary>
        public void StartDriverEventPipeServer()
        {
            lock (this)
            {
                if (_driverEventPipeServer == null)
                {
                    this._driverEventPipeServer = new DriverEventPipeServer();
                }

                if (!_driverEventPipeServer.IsRunning)
                {
                    _driverEventPipeServer.Start();
                }
            }
        }

        /// <summary>
        /// A new server is created on each call and not kept in a field.
        /// </summary>
        public void StartOutlookAddInPipeServer()
        {
            new OutlookAddInPipeServer().Start();
        }

        public void StartNamespaceExtPipeServer()
        {
            new ShellExtensionPipeServer2().Start();
        }
        
        /// <summary>
        /// Guarded by the static field. The client notifies about the logged-in account only the
        /// first time the server is started.
        /// </summary>
        public void StartNorleRioPipeServer()
        {
            if (_norleRioServer == null)
            {
                _norleRioServer = new NorleRioNamedPipeServer();
                _norleRioServer.Start();
                new NorleRioNamedPipeClient().NotifyNorleRioAccountLoggedIn();
            }
        }
        
        /// <summary>
        /// The pipe ACL gives the world SID read/write access and the current user full control,
        /// and is passed in through the server options. If construction, binding or Start throws,
        /// the error is only logged.
        /// </summary>
        public void StartBadgePipeServer()
        {
            if (_badgePipeServer == null)
            {
                try
                {
                    PipeSecurity ps = new PipeSecurity();

                    // 添加允许所有用户访问的规则
                    var everyoneAccount = new System.Security.Principal.SecurityIdentifier(
                        System.Security.Principal.WellKnownSidType.WorldSid, null);
                    ps.AddAccessRule(new PipeAccessRule(everyoneAccount, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));

                    // 添加允许当前用户完全控制的规则
                    ps.AddAccessRule(new PipeAccessRule(
                        System.Security.Principal.WindowsIdentity.GetCurrent().User,
                        PipeAccessRights.FullControl,
                        System.Security.AccessControl.AccessControlType.Allow));

                    // 创建管道服务选项
                    NamedPipeServerOptions options = new NamedPipeServerOptions
                    {
                        PipeSecurity = ps
                    };
                    
                    this._badgePipeServer = new NamedPipeServer(BadgePipeName, options);
                    // The gRPC badge service is bound to the server's ServiceBinder before Start,
                    // using the launcher's WPF controller.
                    RenleniaBadge.BindService(
                        _badgePipeServer.ServiceBinder,
                        new GrpcBadgeNamedPipeService(_wpfController));
                    this._badgePipeServer.Start();
                }
                catch (Exception e)
                {
                    logger.Warn("StartBadgePipeServer error", e);
                }
            }
        }
        
        public void StartProviderStatusUIServer()
        {
            // Created and started only on the first call.
            if (_providerStatusUIPipeServer == null)
            {
                _providerStatusUIPipeServer = new StatusPipeServer();
                _providerStatusUIPipeServer.Start();
            }
        }

        public void StartCopyHookPipeServer()
        {
            // Created and started only on the first call.
            if (_copyHookPipeServer == null)
            {
                _copyHookPipeServer = new CopyHookPipeServer();
                _copyHookPipeServer.Start();
            }
        }

        /// <summary>
        /// Used by the delegate given to ExternalInterfaceServer, so the wrapper's controller is
        /// read at the moment of each request.
        /// </summary>
        private IWpfController GetWpfController()
        {
            return _uiCallbackWrapper.WpfController;
        }

        #endregion StartServers
    }
}
