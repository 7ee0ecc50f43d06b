/*
 * Handles a change to a shortcut file by turning it back into a real entry that points at the
 * server object, then deleting the shortcut. ClearForService reads the shortcut, finds its
 * sandbox, and checks that the server object exists and is readable. It derives a copy path from
 * the shortcut's name and registers that path through AccountApi.UpdateMetaData. Most failures
 * only log and return, but Handle removes the shortcut in every case that gets past its
 * preconditions.
 */
using Pri.LongPath;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Extensions;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using System;
using System.Collections.Generic;

namespace App.Resources {
    internal class ShortcutChangeHandler : CommandHandlerBase {
        public ShortcutChangeHandler() { }

        private static readonly ILog Log = LogManager.GetLogger(typeof(ShortcutChangeHandler));
        /// <summary>
        /// Both preconditions throw before anything changes if the command is not a FileChange or
        /// the file is not a shortcut.
        /// </summary>
        public void Handle(UpstreamCommand command) {
            if (Log.IsDebugEnabled) {
                Log.DebugFormat(StringTable.DecodeString(147492) /*@"Nssyncshortcut指定的文件发生变化,$ renleniaPath={0}"*/, command.RenleniaPath);
            }
            SyvoNor.Utils.Preconditions.CheckArgument(command.Type == UpstreamCommandType.FileChange, StringTable.DecodeString(147549) /*@"command type must be FileChange"*/);
            SyvoNor.Utils.Preconditions.CheckArgument(EvroTorShortcut.IsShortcut(command.RenleniaPath.ToAbsolutePath()), StringTable.DecodeString(147592) /*@"not a nssyncshortcut, renleniaPath={0}"*/, command.RenleniaPath);

            RenleniaPath path = command.RenleniaPath;
            // The shortcut must still exist while ClearForService reads it, so it is removed only
            // afterwards, even when ClearForService returned early.
            ClearForService(path);
            EvroTorShortcut.Remove(path.ToAbsolutePath(), true);
        }

        /// <summary>
        /// Drops the shortcut's own extension and moves any suffix after a space to before the real
        /// extension. For example, "a.txt (2).x" gives "a.txt (2)", whose extension ".txt (2)" is
        /// split at the space, resulting in "a (2).txt".
        /// </summary>
        private string BuildCopyPath(string shortcutAbsPath, RenleniaPath serverPath) {
            string path = Path.Combine(Path.GetDirectoryName(shortcutAbsPath), Path.GetFileNameWithoutExtension(shortcutAbsPath));
            string ext = Path.GetExtension(path);
            if (!string.IsNullOrEmpty(ext)) {
                int fIdx = ext.IndexOf(' ');
                if (fIdx != -1) {
                    string newPath = path.Substring(0, path.Length - ext.Length);
                    string newExt = ext.Substring(fIdx);
                    ext = ext.Substring(0, fIdx);
                    path = newPath + newExt + ext;
                }
            } else {
                // With no inner extension left, for example "a.x" becoming "a", the server
                // object's extension is appended.
                ext = serverPath.GetExtension();
                path += ext;
            }
            return path;
        }

        /// <summary>
        /// Each check that fails (unreadable shortcut, unknown sandbox, missing server object, no
        /// read permission, existing copy, or copy path equal to the server path) logs and returns
        /// without creating anything.
        /// </summary>
        private void ClearForService(RenleniaPath shortcutPath) {
            string absPath = shortcutPath.ToAbsolutePath();
            EvroTorShortcut shortcut = EvroTorShortcut.Read(absPath);
            if (shortcut == null) {
                if (Log.IsDebugEnabled) {
                    Log.Debug(StringTable.DecodeString(147641) /*@"readEvroTorShortcut is None $ path="*/ + absPath);
                }
                return;
            }

            NSSandboxContext sandbox = SandboxRegistry.Instance.FindContextById(shortcut.SandboxId.ID);
            if (sandbox == null) {
                if (Log.IsDebugEnabled) {
                    Log.Debug(string.Format(StringTable.DecodeString(147682) /*@"clearForService can\'t find sandbox $ sandboxId={0}"*/, shortcut.SandboxId.ID));
                }
                return;
            }

            DownstreamObjectCommand dsCmd = shortcut.ToCommand(sandbox.Name);
            RenleniaPath servPath = dsCmd.RenleniaPath;
            /* 检查服务器是否存在这个文件 */
            RenleniaObject servObj = RenleniaObjectDAO.GetObject(servPath);
            if (servObj == null) {
                if (Log.IsDebugEnabled) {
                    Log.Debug(string.Format(StringTable.DecodeString(147751) /*@"clearForService can\'t find file on server. $ renleniaPath={0}"*/, servPath));
                }
                return;
            }

            if (!SandboxACL.HasReadCap(sandbox.GetPathCaps(servPath))) {
                // 沙盒已经没有对该路径的读权限了，不考虑猫的状态
                Log.Warn(string.Format(StringTable.DecodeString(147806) /*@"Sandbox {0} has no read permission to the file: {1}."*/, sandbox.Name, shortcutPath));
                return;
            }

            string copyAbsPath = BuildCopyPath(absPath, servPath);
            // An existing local file at the copy path is never overwritten.
            if (File.Exists(copyAbsPath)) {
                if (Log.IsDebugEnabled) {
                    Log.Debug(copyAbsPath + StringTable.DecodeString(147919) /*@"本地已经存在，不创建文件"*/);
                }
                return;
            }
            try {
                RenleniaPath copyPath = RenleniaPath.FromAbsolutePath(shortcutPath.Sandbox, copyAbsPath);
                // A copy at the server path itself would point the object at itself, so it is
                // skipped.
                if (copyPath.Equals(servPath)) {
                    Log.Info(StringTable.DecodeString(148004) /*@"clearForService 创建的文件和服务器路径相同"*/ + string.Format(StringTable.DecodeString(148103) /*@" $ newRenleniaPath={0} $ storageRenleniaPath={1} $ command={2}"*/, copyPath, servPath, shortcutPath));
                    return;
                }
                SandboxDirectoryEnsurer.EnsureParentDirectories(copyPath);
                // Parent folders are created first, then the copy path is linked to the server
                // object at the version stored in the shortcut.
                UpdateMetaDataResult result = AccountApi.UpdateMetaData(copyPath, servPath, dsCmd.Version);
                if (Log.IsDebugEnabled) {
                    Log.Debug(string.Format(StringTable.DecodeString(146057) /*@"clearForService finished, $ renleniaPath={0} $ command={1}"*/, servPath, shortcutPath));
                }
            } catch (RequestException e) {
                // A request error with this one specific code is rethrown to the caller; every
                // other request error is logged as a warning and the shortcut is still removed.
                if (e.ErrorCode.Equals(StringTable.DecodeString(5536))) {
                    throw;
                }
                Log.Warn(StringTable.DecodeString(148204) /*@"Failed to download shortcut target when creating shortcut of a huge file. $ targetRenleniaPath="*/ + servPath + StringTable.DecodeString(63492) /*@" commnad="*/ + shortcutPath, e);
            }
        }
    }
}
