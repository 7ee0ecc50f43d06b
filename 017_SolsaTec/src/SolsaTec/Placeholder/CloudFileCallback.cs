/*
 * Answers Windows Cloud Files API callbacks for placeholder files, with one static handler per
 * callback type. The static constructor builds CallbackTable, which pairs each CF_CALLBACK_TYPE
 * with its handler. The validate-data, rename, delete and dehydrate handlers each build a
 * CF_OPERATION_INFO and CF_OPERATION_PARAMETERS acknowledgement and run it through
 * CloudFileService.CloudFileExecute under a per-path write lock. The fetch handlers hand work to
 * data or placeholder providers. They register a CancellationTokenSource in hydratingTokenDict
 * under the local path so that the matching cancel callbacks can signal them, while the
 * notification handlers only log or feed sandbox state such as the upstream queue and the deletion
 * cache.
 */
using static Renlenia.StorageProvider.CfApi;
using Downstream;
using log4net;
using Renlenia.Common.Exceptions;
using Renlenia.Common.Models.ClickHouse;
using Renlenia.StorageProvider;
using SolsaTec.Placeholder.DataProviders;
using SolsaTec.Placeholder.OpValidators;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.Helpers;
using SolsaTec.Placeholder.PlaceholderProviders;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.InteropServices;
using System.Threading;
using SolsaTec.Common;

namespace SolsaTec.Placeholder
{
    /// <summary>
    /// Holds only static members. Handlers read everything from the CF_CALLBACK_INFO and
    /// CF_CALLBACK_PARAMETERS passed by reference, and the only shared state is kept in the two
    /// static dictionaries.
    /// </summary>
    public class CloudFileCallback
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CloudFileCallback));

        /// <summary>
        /// Filled once by the static constructor, with a CF_CALLBACK_TYPE_NONE entry kept last; in
        /// the Cloud Files API a NONE entry marks the end of a registration table.
        /// </summary>
        public static readonly List<CF_CALLBACK_REGISTRATION> CallbackTable;

        /// <summary>
        /// One entry per local path with a fetch in progress, added by FetchDataCallback and
        /// FetchPlaceholdersCallback and removed in their finally blocks. Both cancel callbacks
        /// look up this same dictionary, so either cancel type signals whichever fetch is
        /// registered for that path. FetchPlaceholdersCallback refuses any path that already has an
        /// entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string /*local path*/, CancellationTokenSource> hydratingTokenDict
            = new ConcurrentDictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Holds the latest hydration exception per local path. FetchDataCallback only overwrites
        /// values for keys already present, and only for one process name; it never adds a key, so
        /// a path must already be in the map for its exception to be recorded.
        /// </summary>
        public static readonly ConcurrentDictionary<string /*local path*/, Exception> UpstreamHydratePlaceholderPathExceptionMap = new ConcurrentDictionary<string, Exception>();

        /// <summary>
        /// Runs once before the class is first used, so CallbackTable is fully built before any
        /// code can read it.
        /// </summary>
        static CloudFileCallback()
        {
            CallbackTable = new List<CF_CALLBACK_REGISTRATION>
            {
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_CANCEL_FETCH_DATA,
                    Callback = CancelFetchDataCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_CANCEL_FETCH_PLACEHOLDERS,
                    Callback = CancelFetchPlaceholdersCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA,
                    Callback = FetchDataCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS,
                    Callback = FetchPlaceholdersCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE,
                    Callback = NotifyDehydrateCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE_COMPLETION,
                    Callback = NotifyDehydrateCompletionCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE_COMPLETION,
                    Callback = NotifyDeleteCompletionCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_FILE_CLOSE_COMPLETION,
                    Callback = NotifyFileCloseCompletionCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_FILE_OPEN_COMPLETION,
                    Callback = NotifyFileOpenCompletionCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME,
                    Callback = NotifyRenameCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION,
                    Callback = NotifyRenameCompletionCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_VALIDATE_DATA,
                    Callback = ValidateDataCallback,
                },
                new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NONE,
                    Callback = NoneCallback,
                },
            };
            // NOTIFY_DELETE is added only on Windows 11 or later and only when CloudFileUtils
            // enables it. Otherwise the table has no entry for that type and NotifyDeleteCallback
            // is not reached through it.
            if (BasicUtils.IsWin11OrGreater && CloudFileUtils.IsNotifyDeleteCallbackEnabled)
            {
                // Index 6 places the entry just before NOTIFY_DELETE_COMPLETION, the seventh item
                // of the list above, which keeps the NONE terminator last. The list then grows
                // from 13 to 14 entries.
                CallbackTable.Insert(6, new CF_CALLBACK_REGISTRATION
                {
                    Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE,
                    Callback = NotifyDeleteCallback,
                });
            }
        }

        /// <summary>
        /// Handler for the terminator entry; if it is called, it only writes an info line.
        /// </summary>
        private static void NoneCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            log.Info("收到了None类型回调");
        }

        /// <summary>
        /// Calls DataTransferService.RetrieveData for the requested range, then acknowledges that
        /// same range with completion status 0. The range is acknowledged as valid whatever
        /// RetrieveData did, unless RetrieveData throws, in which case no acknowledgement is sent.
        /// </summary>
        private static void ValidateDataCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            // The key is the volume DOS name joined to the volume-relative normalized path; for
            // example, C: and \Sync\a.txt give C:\Sync\a.txt. Every handler builds its path the
            // same way, which lets hydratingTokenDict and the write lock match across callbacks.
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;
            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            var length = callbackParameters.Union.ValidateData.RequiredLength;
            var offset = callbackParameters.Union.ValidateData.RequiredFileOffset;

            var connectionKey = callbackInfo.ConnectionKey;
            var transferKey = callbackInfo.TransferKey;

            DataTransferService.RetrieveData(localPath, connectionKey, transferKey, offset, length);

            log.Info($"收到[获取数据]回调, pid: {pid}, 进程名: {processName}, localPath: {localPath}, length: {length}, offset: {offset}");

            // StructSize and ParamSize are set from Marshal.SizeOf so that the native side
            // receives the size of the marshalled struct layout.
            var opInfo = new CF_OPERATION_INFO
            {
                StructSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_INFO)),
                ConnectionKey = callbackInfo.ConnectionKey,
                TransferKey = callbackInfo.TransferKey,
                Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DATA,
            };
            // Offset and Length repeat the requested range exactly, and CompletionStatus 0 with no
            // flags accepts it.
            var opParams = new CF_OPERATION_PARAMETERS
            {
                ParamSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_PARAMETERS)),
                Union = new OPERATION_PARAMETERS_UNION
                {
                    AckData = new AckData
                    {
                        Flags = CF_OPERATION_ACK_DATA_FLAGS.CF_OPERATION_ACK_DATA_FLAG_NONE,
                        CompletionStatus = 0,
                        Length = callbackParameters.Union.ValidateData.RequiredLength,
                        Offset = callbackParameters.Union.ValidateData.RequiredFileOffset
                    }
                }
            };
            var resultHResult = 0;
            // The lambda captures only the locals opInfo, opParams and resultHResult. The ref
            // parameters callbackInfo and callbackParameters cannot be captured by a lambda in C#,
            // which is why the operation structs are built before this call.
            CloudFileServiceBase.RWLock.RunWithWriteLock(localPath,
                () => { resultHResult = CloudFileService.CloudFileExecute(ref opInfo, ref opParams); });


            // A nonzero HRESULT is only logged. The handler returns void, so the failure goes no
            // further than the warning line.
            if (resultHResult != 0)
            {
                var errMsg = HResultUtils.GetErrorMessageFromHResult(resultHResult);

                log.Warn($"{localPath} 的[获取数据]回调触发失败, 原因: {errMsg}");
            }
        }

        /// <summary>
        /// CloudFileRenameOpValidator computes a completion status from the process name, both
        /// paths, the file identity and the rename flags. That status is sent back in an ACK_RENAME
        /// operation, so the validator's result alone decides whether the rename is accepted.
        /// </summary>
        private static void NotifyRenameCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            // TargetPath is joined to the source's VolumeDosName, so the target is taken to be on
            // the same volume as the source.
            var newLocalPath = callbackInfo.VolumeDosName + callbackParameters.Union.Rename.TargetPath;
            var fileIdentity = callbackInfo.FileIdentity;
            var isDir = callbackParameters.Union.Rename.Flags.HasFlag(CF_CALLBACK_RENAME_FLAGS.CF_CALLBACK_RENAME_FLAG_IS_DIRECTORY);

            log.Info($"收到[重命名]回调, pid：{pid}, 进程名：{processName}, 是否文件夹: {isDir}, localPath: {localPath}, newLocalPath: {newLocalPath}");

            CF_OPERATION_INFO opInfo = new CF_OPERATION_INFO
            {
                StructSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_INFO)),
                ConnectionKey = callbackInfo.ConnectionKey,
                TransferKey = callbackInfo.TransferKey,
                Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_RENAME,
            };

            int completionStatus = CloudFileRenameOpValidator.GetRenameOpCompletionStatus(processName, localPath,
                newLocalPath, fileIdentity, callbackParameters.Union.Rename.Flags);

            var opParams = new CF_OPERATION_PARAMETERS
            {
                ParamSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_PARAMETERS)),
                Union = new OPERATION_PARAMETERS_UNION
                {
                    AckRename = new Renlenia.StorageProvider.CfApi.AckRename
                    {
                        CompletionStatus = completionStatus,
                        Flags = CF_OPERATION_ACK_RENAME_FLAGS.CF_OPERATION_ACK_RENAME_FLAG_NONE,
                    }
                }
            };

            log.Info($"本地重命名是否允许: {completionStatus}");

            var resultHResult = 0;
            // The write lock here is keyed by the target path, not by the source path as in the
            // other acknowledging handlers.
            CloudFileServiceBase.RWLock.RunWithWriteLock(newLocalPath,
                () => { resultHResult = CloudFileService.CloudFileExecute(ref opInfo, ref opParams); });

            if (resultHResult != 0)
            {
                log.Warn($"{localPath} 的[重命名]回调触发失败, 原因: {HResultUtils.GetErrorMessageFromHResult(resultHResult)}");
            }
        }

        /// <summary>
        /// Reached only when the static constructor registers it. CloudFileDeleteOpValidator
        /// derives the completion status from the process name, the directory flag, the path and
        /// the file identity. The status is returned in an ACK_DELETE operation under the write
        /// lock for the path, and a failed execute is only logged.
        /// </summary>
        private static void NotifyDeleteCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            var isDir = callbackParameters.Union.Delete.Flags
                .HasFlag(CF_CALLBACK_DELETE_FLAGS.CF_CALLBACK_DELETE_FLAG_IS_DIRECTORY);

            var fileIdentity = callbackInfo.FileIdentity;

            log.Info($"收到[删除文件]回调, pid：{pid}, 进程名：{processName}, localPath: {localPath}, 是否是目录: {isDir}");

            CF_OPERATION_INFO opInfo = new CF_OPERATION_INFO
            {
                ConnectionKey = callbackInfo.ConnectionKey,
                TransferKey = callbackInfo.TransferKey,
                Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DELETE,
                StructSize = (uint)Marshal.SizeOf<CF_OPERATION_INFO>()
            };

            var completionStatus = CloudFileDeleteOpValidator.GetDeleteOpCompletionStatus(processName, isDir, localPath,
                fileIdentity);

            var opParams = new CF_OPERATION_PARAMETERS
            {
                Union = new OPERATION_PARAMETERS_UNION
                {
                    AckDelete = new AckDelete
                    {
                        CompletionStatus = completionStatus,
                        Flags = CF_OPERATION_ACK_DELETE_FLAGS.CF_OPERATION_ACK_DELETE_FLAG_NONE,
                    }
                },
                ParamSize = (uint)Marshal.SizeOf<CF_OPERATION_PARAMETERS>()
            };
            log.Info($"回复[删除文件]回调, completionStatus: {completionStatus}");
            int resultHResult = 0;
            CloudFileServiceBase.RWLock.RunWithWriteLock(localPath,
                () => { resultHResult = CloudFileService.CloudFileExecute(ref opInfo, ref opParams); });

            if (resultHResult != 0)
            {
                log.Warn($"{localPath} 的[删除文件]回调触发失败, result: {HResultUtils.GetErrorMessageFromHResult(resultHResult)}");
            }
        }

        /// <summary>
        /// Always acknowledges dehydration with completion status 0 and no flags. No check is made
        /// on the path or the requesting process before accepting.
        /// </summary>
        private static void NotifyDehydrateCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;
            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            log.Info($"收到[降温]回调, pid：{pid}, 进程名：{processName}, localPath: {localPath}");

            CF_OPERATION_INFO opInfo = new CF_OPERATION_INFO
            {
                StructSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_INFO)),
                ConnectionKey = callbackInfo.ConnectionKey,
                TransferKey = callbackInfo.TransferKey,
                Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DEHYDRATE
            };

            var opParams = new CF_OPERATION_PARAMETERS
            {
                ParamSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_PARAMETERS)),
                Union = new OPERATION_PARAMETERS_UNION
                {
                    AckDehydrate = new AckDehydrate
                    {
                        CompletionStatus = 0,
                        Flags = CF_OPERATION_ACK_DEHYDRATE_FLAGS.CF_OPERATION_ACK_DEHYDRATE_FLAG_NONE,
                    }
                }
            };

            var resultHResult = 0;
            CloudFileServiceBase.RWLock.RunWithWriteLock(localPath,
                () => { resultHResult = CloudFileService.CloudFileExecute(ref opInfo, ref opParams); });

            if (resultHResult != 0)
            {
                log.Warn($"{localPath} 的[降温完成]回调触发失败, 原因: {HResultUtils.GetErrorMessageFromHResult(resultHResult)}");
            }
        }

        /// <summary>
        /// Signals the token registered for this path, if there is one. When there is no entry,
        /// because the fetch has already finished or never registered, nothing happens.
        /// </summary>
        private static void CancelFetchPlaceholdersCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            log.Info(
                $"收到[取消获取占位符]回调, localPath: {localPath}, Flags: {callbackParameters.Union.Cancel.Flags}");

            if (hydratingTokenDict.TryGetValue(localPath, out var tokenSource))
            {
                tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Only writes a debug line when debug logging is on; no state changes.
        /// </summary>
        private static void NotifyDehydrateCompletionCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            if (log.IsDebugEnabled)
            {
                log.Debug($"收到[验证数据]回调, localPath: {localPath}");
            }
        }

        /// <summary>
        /// Uses the same lookup as CancelFetchPlaceholdersCallback, so it also signals a
        /// placeholder fetch if that is what is registered for the path. Whether the work actually
        /// stops depends on the provider observing the token it was given.
        /// </summary>
        private static void CancelFetchDataCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            log.Info($"收到[取消获取数据]回调, localPath: {localPath}, Flags: {callbackParameters.Union.Cancel.Flags}");

            if (hydratingTokenDict.TryGetValue(localPath, out var tokenSource))
            {
                tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Requests from two listed processes, and requests for paths that are not existing
        /// placeholders, are failed at once with fixed completion statuses. Otherwise a token is
        /// registered for the path and the range is hydrated. CloudFileDataProvider handles paths
        /// inside a known sandbox, and SandboxLinkFileDataProvider handles unmapped paths with the
        /// link suffix. Any exception other than FatalException becomes a failed acknowledgement.
        /// </summary>
        private static void FetchDataCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            var connectionKey = callbackInfo.ConnectionKey;
            var transferKey = callbackInfo.TransferKey;

            var offset = callbackParameters.Union.FetchData.RequiredFileOffset;
            var length = callbackParameters.Union.FetchData.RequiredLength;
            var fileIdentity = callbackInfo.FileIdentity;

            // The using block disposes the source only after the finally below has removed it from
            // hydratingTokenDict. A cancel callback arriving after that removal finds no entry.
            using (var tokenSource = new CancellationTokenSource())
            {
                // These two process names are refused before logging and before a token is
                // registered, so their requests leave no trace in the info log or in
                // hydratingTokenDict.
                if (processName.Equals("MagicScaler.Service", StringComparison.OrdinalIgnoreCase) ||
                    processName.Equals("MagicScaler", StringComparison.OrdinalIgnoreCase))
                {
                    FileDataProviderBase.AckFetchDataFailed(connectionKey, transferKey, offset, length,
                        tokenSource.Token, -1073688814);
                    return;
                }

                log.Info($"收到[获取数据]回调, pid: {pid}, 进程名: {processName}, localPath: {localPath}, length: {length}, offset: {offset}, Flags: {callbackParameters.Union.FetchData.Flags}");

                // File.Exists is false for a directory as well as for a missing path, so a
                // directory also gets this failure.
                if (!File.Exists(localPath) || !EvroTorPlaceholder.IsPlaceholder(localPath))
                {
                    log.Warn($"文件不存在或不是占位符, 无法获取数据: {localPath}");
                    FileDataProviderBase.AckFetchDataFailed(connectionKey, transferKey, offset, length,
                        tokenSource.Token, -1073688810);
                    return;
                }

                try
                {
                    // AddOrUpdate replaces any source already stored for the path, so a cancel
                    // callback reaches the most recently registered fetch.
                    hydratingTokenDict.AddOrUpdate(localPath, tokenSource, (key, existing) => tokenSource);
                    // A null context means no registered sandbox mount point covers this path.
                    var sandboxContext = SandboxRegistry.Instance.GetContextByMntPoint(localPath);
                    if (sandboxContext == null)
                    {
                        // Only unmapped paths ending with this fixed suffix are served; any other
                        // unmapped path fails with its own completion status.
                        if (localPath.EndsWith("<sandbox-link-suffix>", StringComparison.OrdinalIgnoreCase))
                        {
                            SandboxLinkFileDataProvider.HydrateSandboxLinkFileData(localPath, fileIdentity,
                                connectionKey, transferKey, offset, length, tokenSource.Token);
                        }
                        else
                        {
                            log.Warn($"找不到对应的同步目录, 无法获取数据: {localPath}");
                            FileDataProviderBase.AckFetchDataFailed(connectionKey, transferKey, offset, length,
                                tokenSource.Token, -1073688813);
                        }
                    }
                    else
                    {
                        CloudFileDataProvider.HydrateFileData(sandboxContext, localPath, fileIdentity,
                            connectionKey, transferKey, offset, length, tokenSource.Token);
                    }
                }
                catch (FatalException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    log.Warn($"获取数据失败: {localPath}", e);
                    // The exception is stored only for one process name and only when the path is
                    // already a key. It then replaces any earlier value for that key.
                    if (processName.Equals("<client-process-name>") &&
                        UpstreamHydratePlaceholderPathExceptionMap.ContainsKey(localPath))
                    {
                        UpstreamHydratePlaceholderPathExceptionMap.AddOrUpdate(localPath, e, (key, existing) => e);
                    }
                    // RemoteException gets a completion status of its own, and every other
                    // exception shares the second one, so the two kinds of failure are reported
                    // with different codes.
                    var completionStatus = e is RemoteException ? -1073688815 : -1073688814;
                    FileDataProviderBase.AckFetchDataFailed(connectionKey, transferKey, offset, length,
                        tokenSource.Token, completionStatus);
                }
                finally
                {
                    // Runs on success, on failure and on a rethrown FatalException alike.
                    // TryRemove drops whatever source is stored for the path at that moment.
                    hydratingTokenDict.TryRemove(localPath, out _);
                }
            }
        }

        /// <summary>
        /// CloudFilePlaceholdersProvider.PopulateDirContent fills the directory at localPath under
        /// a cancellable token. Requests from the two refused process names, and requests for a
        /// path that already has an entry in hydratingTokenDict, are failed with the same fixed
        /// completion status.
        /// </summary>
        private static void FetchPlaceholdersCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            var pattern = callbackParameters.Union.FetchPlaceholders.Pattern;
            var fileIdentity = callbackInfo.FileIdentity;

            var connectionKey = callbackInfo.ConnectionKey;
            var transferKey = callbackInfo.TransferKey;

            if (processName.Equals("MagicScaler.Service", StringComparison.OrdinalIgnoreCase) ||
                processName.Equals("MagicScaler", StringComparison.OrdinalIgnoreCase))
            {
                CloudFilePlaceholdersProvider.AckFetchPlaceholderFailed(connectionKey,
                    transferKey,
                    -1073688814);
                return;
            }

            log.Info($"收到[获取占位符]回调，pid：{pid}，进程名：{processName}, localPath: {localPath}, pattern: {pattern}");

            // An existing entry means a fetch for this path is registered. The request is refused
            // rather than replacing that fetch's token.
            if (hydratingTokenDict.ContainsKey(localPath))
            {
                CloudFilePlaceholdersProvider.AckFetchPlaceholderFailed(connectionKey, transferKey, -1073688814);
                return;
            }

            using (var tokenSource = new CancellationTokenSource())
            {
                // There is no catch here, so exceptions from PopulateDirContent leave the callback
                // after the finally block removes the token entry.
                try
                {
                    hydratingTokenDict.AddOrUpdate(localPath, tokenSource, (key, existing) => tokenSource);
                    CloudFilePlaceholdersProvider.PopulateDirContent(localPath,
                        fileIdentity,
                        connectionKey,
                        transferKey,
                        tokenSource.Token);
                }
                finally
                {
                    hydratingTokenDict.TryRemove(localPath, out _);
                }
            }
        }

        /// <summary>
        /// Only logs. oldPath holds the path reported in callbackInfo, which the log labels as the
        /// current path, while the source path comes from the RenameCompletion parameters. Both
        /// paths take the same VolumeDosName prefix.
        /// </summary>
        private static void NotifyRenameCompletionCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var oldPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            var renameCompletion = callbackParameters.Union.RenameCompletion;
            var sourcePath = callbackInfo.VolumeDosName + renameCompletion.SourcePath;

            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            log.Info($"收到[重命名完成]回调, 原始路径: {sourcePath}, 现路径: {oldPath}, pid：{pid}, 进程名：{processName}");
        }

        /// <summary>
        /// Enqueues an UpstreamFileChangeCommand at the tail of the sandbox's UpstreamQ for the
        /// opened file. This happens only when the opening process is in
        /// FileLockOnOpenProcessNameWhiteList, compared ignoring case, and the path lies in a
        /// sandbox that is ready to watch.
        /// </summary>
        private static void NotifyFileOpenCompletionCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;
            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            if (log.IsDebugEnabled)
            {
                log.Debug($"收到[删除文件] 已被处理, pid：{pid}, 进程名：{processName}, 是否是目录, localPath: {localPath}");
            }
            // A blank process name ends the handler before any sandbox lookup.
            if (string.IsNullOrWhiteSpace(processName))
            {
                return;
            }
            try
            {
                var sandboxContext = SandboxRegistry.Instance.GetContextByMntPoint(localPath);
                // Each failed precondition returns silently with nothing queued: no sandbox, a
                // sandbox not ready, or a path that cannot be converted.
                if (sandboxContext == null || !sandboxContext.IsReadyToWatch)
                {
                    return;
                }
                var renleniaPath = RenleniaPath.FromAbsolutePath(sandboxContext.Name, localPath);
                if (renleniaPath == null)
                {
                    return;
                }
                if (CloudFileOpValidatorBase.FileLockOnOpenProcessNameWhiteList.Contains(processName, StringComparer.OrdinalIgnoreCase))
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug($"云端删除发生，入队一条上传任务: {renleniaPath}");
                    }
                    var upstreamCommand = new UpstreamFileChangeCommand(renleniaPath,
                        UpstreamCommandDestination.ExecutionQueueTail);
                    sandboxContext.UpstreamQ.Enqueue(upstreamCommand);
                }
            }
            catch (Exception e)
            {
                log.Warn($"可能存在写锁文件删除接受的时序问题，pid：{pid}, 进程名：{processName}, localPath: {localPath}", e);
            }
        }

        /// <summary>
        /// Records a DeletionEvent with the process name and id in the sandbox's
        /// DeletionEventCache, keyed by the converted path. Nothing is recorded when the process
        /// name is blank, when FeatureFlags.IsDisabled is true, when the path is a document edit
        /// temp file, when the sandbox is missing or not ready, or when the path cannot be
        /// converted.
        /// </summary>
        private static void NotifyDeleteCompletionCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;
            var pid = callbackInfo.ProcessInfo.ProcessId;
            var processName = Path.GetFileName(callbackInfo.ProcessInfo.ImagePath);

            log.Info($"收到[删除文件]回调, localPath: {localPath}, pid：{pid}, 进程名：{processName}");
            if (string.IsNullOrWhiteSpace(processName))
            {
                return;
            }
            if (!FeatureFlags.IsDisabled)
            {
                if (!RenleniaPathHelper.IsDocumentEditTempFile(localPath))
                {
                    var sandboxContext = SandboxRegistry.Instance.GetContextByMntPoint(localPath);
                    if (sandboxContext == null || !sandboxContext.IsReadyToWatch)
                    {
                        return;
                    }
                    var renleniaPath = RenleniaPath.FromAbsolutePath(sandboxContext.Name, localPath);
                    if (renleniaPath == null)
                    {
                        return;
                    }
                    var deletionEvent = new DeletionEvent
                    {
                        RenleniaPath = renleniaPath.ToRenleniaPath(),
                        ProcessName = processName,
                        ProcessId = (int)pid,
                    };
                    if (log.IsDebugEnabled)
                    {
                        log.Debug($"Drive {sandboxContext.Name}: {localPath} 已被 {pid}, {processName} [删除]");
                    }
                    // The cache key is computed again with ToRenleniaPath, giving the same value
                    // stored in the event. The item is added with CacheItemPriority.Default from
                    // System.Runtime.Caching.
                    sandboxContext.DeletionEventCache.TryAdd(renleniaPath.ToRenleniaPath(), deletionEvent, CacheItemPriority.Default);
                }
            }
        }

        /// <summary>
        /// Only writes a debug line with the path when debug logging is on; it changes no state.
        /// </summary>
        private static void NotifyFileCloseCompletionCallback([In] ref CF_CALLBACK_INFO callbackInfo,
            [In] ref CF_CALLBACK_PARAMETERS callbackParameters)
        {
            var localPath = callbackInfo.VolumeDosName + callbackInfo.NormalizedPath;

            if (log.IsDebugEnabled)
            {
                log.Debug($"收到[文件已被打开]回调, localPath: {localPath}");
            }
        }
    }
}
