using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Renlenia.Common.Models.CopyHook;
using SyvoNor.Utils;
using Pri.LongPath;
using ShellIntegration;
using File = Pri.LongPath.File;

namespace Renlenia.COMLocalServer.ShellServices.CopyHook
{
    [Guid("282B6B7B-CED9-4800-8946-C687E45C4FCB")]
    [ComVisible(true)]
    public partial class StorageProviderCopyHook : ReferenceCountedObjectBase, IStorageProviderCopyHook
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(
          typeof(StorageProviderCopyHook));


        /// <summary>
        /// Per-instance state from the most recent callback. The finalizer uses it to remove this
        /// instance's entry from the shared directory sets.
        /// </summary>
        private ShellFileOperation? _op;
        private string _curDirKeyMoveTo = string.Empty;
        private string _curDirKeyMoveFrom = string.Empty;
        private string _srcTmp = string.Empty;


        /// <summary>
        /// These static sets record the directories seen in pre-scan callbacks, so that later
        /// FO_MOVE or FO_DELETE calls on the same directory can be matched across hook instances.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> MoveFromDirs = new ConcurrentDictionary<string, object>();
        private static readonly ConcurrentDictionary<string, object> MoveToDirs = new ConcurrentDictionary<string, object>();

        public StorageProviderCopyHook()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("StorageProviderCopyHook()");
            }
        }

        /// <summary>
        /// Removes the directory that the last callback registered. The set it removes from depends
        /// on the operation kind of that last callback.
        /// </summary>
        ~StorageProviderCopyHook()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"[~StorageProviderCopyHook] => IsFinalizer=({_op}, {_srcTmp})");
            }

            if (_op == ShellFileOperation.PRE_DELETE_SCAN)
            {
                MoveFromDirs.TryRemove(_srcTmp, out var v);
            }
            else if (_op == ShellFileOperation.PRE_MOVE_SCAN)
            {
                MoveToDirs.TryRemove(_srcTmp, out var v);
            }
        }


        #region IStorageProviderCopyHook


        public int CopyCallback([Optional] IntPtr hwnd, ShellFileOperation operation, FILEOP_FLAGS flags,
            [MarshalAs(UnmanagedType.LPWStr)] string srcDir, FileFlagsAndAttributes srcAttribs,
            [Optional, MarshalAs(UnmanagedType.LPWStr)]  string destDir, FileFlagsAndAttributes destAttribs,
            out MB_RESULT result)
        {

            this._op = operation;
            this._srcTmp = srcDir;

            Logger.Info($"[::CopyCallback] => operation={operation}, srcDir={srcDir}, destDir={destDir} flags={flags}");

            // The default is to let the operation proceed. An exception caught below also leaves
            // the answer at IDYES.
            result = MB_RESULT.IDYES;


            try
            {
                CopyHookOperation? copyHookOp;
                switch (operation)
                {
                    case ShellFileOperation.PRE_MOVE_SCAN:
                        {
                            // Only the first pre-move directory of this instance is recorded.
                            // Items below it are later let through in FO_MOVE without a separate
                            // request.
                            if (string.IsNullOrEmpty(_curDirKeyMoveTo))
                            {
                                MoveToDirs.TryAdd(srcDir, null);
                                _curDirKeyMoveTo = srcDir;
                            }
                            // There will be two hooks: PRE_MOVE_SCAN, FO_MOVE, we do not respond to PRE_MOVE_SCAN.
                            result = MB_RESULT.IDNO;
                            return ERROR_SUCCESS;
                        }
                    case ShellFileOperation.PRE_DELETE_SCAN:
                        {
                            if (string.IsNullOrEmpty(_curDirKeyMoveFrom))
                            {
                                MoveFromDirs.TryAdd(srcDir, null);
                                _curDirKeyMoveFrom = srcDir;
                            }
                            copyHookOp = CopyHookOperation.Delete;
                        }
                        break;
                    case ShellFileOperation.FO_MOVE:
                        {
                            copyHookOp = CopyHookOperation.Move;
                            if (MoveToDirs.TryGetValue(srcDir, out var obj))
                            {
                                _curDirKeyMoveTo = srcDir;
                            }
                        }
                        break;
                    case ShellFileOperation.FO_RENAME:
                        {
                            copyHookOp = CopyHookOperation.Rename;
                        }
                        break;
                    case ShellFileOperation.FO_DELETE:
                        {
                            copyHookOp = CopyHookOperation.Delete;
                            if (MoveFromDirs.TryGetValue(srcDir, out var obj))
                            {
                                _curDirKeyMoveFrom = srcDir;
                            }
                        }
                        break;
                    default:
                    {
                        // Do nothing with other operation callbacks.
                        return ERROR_SUCCESS;
                    }
                }

                if (!copyHookOp.HasValue)
                {
                    return ERROR_SUCCESS;
                }

                if (string.IsNullOrEmpty(srcDir))
                {
                    return ERROR_SUCCESS;
                }

                // A path that exists as a file is always allowed, so only directories reach the
                // lock check and the client request.
                if (File.Exists(srcDir))
                {
                    return ERROR_SUCCESS;
                }

                // Real sending copy-hook request
                #region Send COPY-HOOK Request

                switch (operation)
                {
                    case ShellFileOperation.FO_DELETE:
                    {
                        if (!string.IsNullOrEmpty(_curDirKeyMoveFrom))
                        {
                            // A directory below the recorded delete root is allowed without
                            // another request. The flag passed here differs from the one used for
                            // moves and pre-delete checks.
                            if (DirectoryUtils.IsDescendant(_curDirKeyMoveFrom, srcDir, true))
                            {
                                return ERROR_SUCCESS;
                            }
                        }
                    }
                        break;
                    case ShellFileOperation.FO_MOVE:
                    {
                        if (!string.IsNullOrEmpty(_curDirKeyMoveTo))
                        {
                            if (DirectoryUtils.IsDescendant(_curDirKeyMoveTo, srcDir, false))
                            {
                                return ERROR_SUCCESS;
                            }
                        }
                    }
                        break;
                    default:
                    {
                        if (operation == ShellFileOperation.PRE_DELETE_SCAN)
                        {
                            if (!string.IsNullOrEmpty(_curDirKeyMoveFrom))
                            {
                                if (DirectoryUtils.IsDescendant(_curDirKeyMoveFrom, srcDir, false))
                                {
                                    return ERROR_SUCCESS;
                                }
                            }
                        }
                    }
                        break;

                }


                // A directory carrying the lock marker stream is refused, and a warning is shown
                // over Explorer's window.
                if (NTFSUtils.IsAdsStreamExists(srcDir, MarkAdsStream))
                {
                    Logger.Info($"Operation '{copyHookOp}' to '{srcDir}' is not allowed, file was locked.");

                    var handle = new NativeWindow();
                    handle.AssignHandle(hwnd);
                    MessageBox.Show(handle, ShellResources.CopyHookMsgBox_OpNotAllowed_Text, ShellResources.CopyHookMsgBox_OpNotAllowed_Caption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    result = MB_RESULT.IDCANCEL;
                    return ERROR_SUCCESS;
                }

                CopyHookOpModel ops = new CopyHookOpModel()
                {
                    Operation = copyHookOp.Value,
                    Source = srcDir,
                    Destination = destDir,
                    ParentHwnd = hwnd.ToInt64()
                };
                // The client decides the outcome. A false reply cancels the operation.
                var res = CopyHookPipeClient.Instance.SendCopyHookRequest(ops);

                result = res ? MB_RESULT.IDYES : MB_RESULT.IDCANCEL;


                #endregion
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to process copyhook request.", ex);
            }
            return ERROR_SUCCESS;
        }
        #endregion


    }
}
