/*
 * Holds the state of one sandbox. Some of it is fixed at construction: the sandbox, its config
 * table name, its plugin, the command queues, the lock table, the peer container and the polling
 * context. The rest is mutable sync info guarded by lock(this). The constructor loads a persisted
 * remote-wipe key from the config table. SetInfo later fills in the channel id, LAN sync cipher,
 * privacy flag and path permissions, and getters that check infoInitialized throw until then. Lock
 * operations delegate to FileLockTable. Permission checks scan PathPerms in list order, and
 * SavePermToDB writes permissions back only after SetPermDiffFromDB has marked them changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Disk;
using SolsaTec.LANSync;
using SolsaTec.LongPolling;
using SolsaTec.Plugins;
using SolsaTec.Shared;
using SolsaTec.Shared.Exceptions;
using SyvoNor.Utils;
using App.Resources;

namespace SolsaTec.Context
{
    public class NSSandboxContext
    {
        // All these fields are mutable. So need to be synchronized.
        #region SyncedByThis

        private long savedDownstreamEventId;
        /// <summary>
        /// Null means not yet loaded; the getter fills it from the database on first read.
        /// </summary>
        private ImmutableNTFSJournalInfo savedUpstreamJournalInfo;
        private bool infoInitialized;
        /// <summary>
        /// Null until SetInfo runs, and then a private copy of the cipher from the info.
        /// </summary>
        private byte[] lanSyncCipher;
        /// <summary>
        /// Null means remote wipe is off, which is exactly what WipeDataWhenLostAccess reports.
        /// </summary>
        private byte[] remoteWipeKey;
        private string channelId;
        private ReadOnlyCollection<CapsOnPath> pathPerms;
        /// <summary>
        /// Dirty flag: set by SetPermDiffFromDB and cleared by SavePermToDB after a successful
        /// write.
        /// </summary>
        private bool permDiffFromDb;
        private bool isPrivate;

        #endregion SyncedByThis

        // Fields that are immutable.
        private readonly SolsaTec.Common.NSSandbox sandbox;
        private readonly string configTableName;
        private readonly SolsaTec.Plugins.NSSandboxPlugin plugin;

        // Fields that are neithor immutable nor mutable.
        private readonly DownstreamCommandQueue downstreamQ = new DownstreamCommandQueue();

        private readonly UpstreamCommandQueue upstreamQ = new UpstreamCommandQueue();
        private readonly FileLockTable lockTable;
        private readonly NSPeerContainer peerContainer = new NSPeerContainer();
        private readonly PollingContext pollingContext = new PollingContext();

        public NSSandboxContext(SolsaTec.Common.NSSandbox sandboxName)
        {
            sandbox = sandboxName;
            configTableName = NSSandboxDAO.GetConfigTableName(sandbox);
            lockTable = new FileLockTable(sandboxName);
            // When the property is absent the default value leads to a null key, so wipe starts
            // disabled.
            string base64CipherVal = PropertyDAO.GetString(
                RenleniaDb.Instance, configTableName, StringTable.DecodeString(172044), "");
            remoteWipeKey = string.IsNullOrEmpty(base64CipherVal) ? null : Convert.FromBase64String(base64CipherVal);
            plugin = NSSandboxPluginManager.Instance.GetPlugin(sandboxName);
        }

        public SolsaTec.Plugins.NSSandboxPlugin Plugin
        {
            get
            {
                return plugin;
            }
        }

        public void Lock(SolsaTec.Common.RenleniaPath nsPath, LockInfo lockInfo)
        {
            lockTable.PutLockInfo(
                nsPath, lockInfo
            );
        }

        public Dictionary<String, LockInfo> GetAllLockedFiles()
        {
            return lockTable.GetLockInfosSnapshot();
        }

        /// <summary>
        /// Lock and unlock checks call the same stamp comparison and differ only in the boolean
        /// flag passed.
        /// </summary>
        public bool ShouldSkipDownstreamLockOp(RenleniaPath nsPath, long opOrderStamp)
        {
            return lockTable.IsOpOrderStampAtLeast(nsPath, opOrderStamp, true);
        }

        public bool ShouldSkipDownstreamUnlockOp(SolsaTec.Common.RenleniaPath nsPath, long opOrderStamp)
        {
            return lockTable.IsOpOrderStampAtLeast(nsPath, opOrderStamp, false);
        }

        public long GetMostRecentOpOrderStamp(SolsaTec.Common.RenleniaPath nsPath)
        {
            return lockTable.GetOpOrderStamp(nsPath);
        }

        /// <summary>
        /// Counts only locks whose MachineName equals this device's name. An empty snapshot returns
        /// before SyncSession is consulted.
        /// </summary>
        public int GetLockedFilesCount()
        {
            int count = 0;
            Dictionary<String, LockInfo> map = lockTable.GetLockInfosSnapshot();
            if (map.Count == 0)
            {
                return 0;
            }
            String machineName = SyncSession.GetInstance().DeviceName;
            foreach (KeyValuePair<String, LockInfo> entry in map)
            {
                if ((entry).Value.MachineName.Equals(machineName))
                {
                    count++;
                }
            }
            return count;
        }

        public SolsaTec.DAO.LockInfo GetLockInfo(RenleniaPath nsPath)
        {
            return lockTable.GetLockInfo(nsPath);
        }

        public void DownstreamUnlock(RenleniaPath nsPath, long opOrderStamp)
        {
            bool unlocked = lockTable.ReleaseLock(nsPath, opOrderStamp, false);
        }

        /// <summary>
        /// Mirrors DownstreamUnlock and differs only in the flag passed to ReleaseLock.
        /// </summary>
        public void UpstreamUnlock(RenleniaPath nsPath, long opOrderStamp)
        {
            bool unlocked = lockTable.ReleaseLock(nsPath, opOrderStamp, true);
        }

        public bool HasSubLockedFiles(RenleniaPath nsPath)
        {
            return lockTable.ContainsIndexedPath(nsPath);
        }

        public String ConfigTableName
        {
            get
            {
                return configTableName;
            }
        }

        public bool WipeDataWhenLostAccess
        {
            get
            {
                // The lock is reentrant, so SetInfo can read this property while already holding
                // it.
                lock (this)
                {
                    return remoteWipeKey != null;
                }
            }
        }

        public DownstreamCommandQueue DownstreamQ
        {
            get
            {
                return downstreamQ;
            }
        }

        public UpstreamCommandQueue UpstreamQ
        {
            get
            {
                return upstreamQ;
            }
        }

        // Returns a checkpoint of both upstream and downstream.
        internal NSSandboxCheckPoint CheckPoint
        {
            // Builds a fresh checkpoint on each call from the queues' current checkpoints.
            get
            {
                return new NSSandboxCheckPoint(
                    this,
                    downstreamQ.EventIdCheckPoint,
                    upstreamQ.CheckPoint);
            }
        }

        public SolsaTec.Common.NSSandbox Name
        {
            get
            {
                return sandbox;
            }
        }

        public bool IsPlaceHolder
        {
            get
            {
                return Name.IsPlaceHolder;
            }
        }

        public NSPeerContainer NSPeerContainer
        {
            get
            {
                return peerContainer;
            }
        }

        public long SavedDownstreamEventId
        {
            get
            {
                lock (this)
                {
                    return savedDownstreamEventId;
                }
            }
            set
            {
                lock (this)
                {
                    savedDownstreamEventId = value;
                }
            }
        }

        public ImmutableNTFSJournalInfo SavedUpstreamJournalInfo
        {
            get
            {
                lock (this)
                {
                    // The first read loads the upstream checkpoint from the database under the
                    // lock, and later reads return the cached value. Setting null forces a reload
                    // on the next read.
                    if (savedUpstreamJournalInfo == null)
                    {
                        savedUpstreamJournalInfo = UpstreamCheckPoint.ReadFromDB(this).JournalInfo;
                    }
                    return savedUpstreamJournalInfo;
                }
            }
            set
            {
                lock (this)
                {
                    savedUpstreamJournalInfo = value;
                }
            }
        }

        public byte[] LANSyncHMAC256Key
        {
            get
            {
                return GetLANSyncCipherOrThrow();
            }
        }

        public byte[] LANSyncAES128Key
        {
            get
            {
                // The AES key is the first 16 bytes of the cipher; for a 32-byte cipher it is
                // bytes 0 through 15. The cipher must therefore be at least 16 bytes long.
                byte[] cipher = LanSyncCipher;
                if (cipher == null)
                {
                    throw new FatalException(StringTable.DecodeString(171791));
                }
                byte[] AESKeyAsCipher = new byte[16];
                Array.Copy(cipher, 0, AESKeyAsCipher, 0, 16);
                return AESKeyAsCipher;
            }
        }

        public byte[] RemoteWipeKey
        {
            get
            {
                // Throws when wipe is disabled. Otherwise it returns a copy, so callers cannot
                // alter the stored key.
                Preconditions.CheckState(
                    WipeDataWhenLostAccess,
                    StringTable.DecodeString(171929));

                byte[] b = new byte[remoteWipeKey.Length];
                Array.Copy(remoteWipeKey, 0, b, 0, remoteWipeKey.Length);
                return b;
            }
        }

        // Must be synchronized, if updating sandbox info.
        public void SetInfo(SandboxInfo info)
        {
            // Read before taking the lock, so the session is not queried while this object is
            // locked.
            bool enableWipeData = SyncSession.GetInstance().IsHiddenFlag;
            lock (this)
            {
                channelId = info.ChannelId;
                // A copy, so later changes to the info's array cannot reach the field; the
                // LanSyncCipher getter depends on this when it hands out the reference.
                lanSyncCipher = new byte[info.LanSyncCipher.Length];
                info.LanSyncCipher.CopyTo(lanSyncCipher, 0);
                isPrivate = info.IsPrivate;
                pathPerms = info.PathPerms.ConvertAll(
                    new Converter<CapsOnPathBean, CapsOnPath>(ToCapsOnPath)
                ).AsReadOnly();

                // Acts only when the wipe setting changes. Turning it on derives the key as the
                // first 16 bytes of the SHA-256 of the cipher and persists it as base64. Turning
                // it off clears the key and deletes the property. If the setting is unchanged, the
                // key is kept even when the cipher changed.
                if (WipeDataWhenLostAccess != enableWipeData)
                {
                    if (enableWipeData)
                    {
                        using (var sha256 = new SHA256Managed())
                        {
                            var hash256 = sha256.ComputeHash(lanSyncCipher);
                            remoteWipeKey = new byte[16];
                            Array.Copy(hash256, 0, remoteWipeKey, 0, 16);
                        }

                        Property prop = new Property(
                        StringTable.DecodeString(172044),
                            System.Convert.ToBase64String(remoteWipeKey)
                        );
                        PropertyDAO.Save(RenleniaDb.Instance, configTableName, prop);
                    }
                    else
                    {
                        remoteWipeKey = null;
                        PropertyDAO.Delete(RenleniaDb.Instance, configTableName, StringTable.DecodeString(172044));
                    }
                }

                // Set last, under the same lock, so no reader sees the object as initialized with
                // only some fields filled.
                infoInitialized = true;
            }
        }

        private byte[] LanSyncCipher
        {
            get
            {
                lock (this)
                {
                    // Throws until SetInfo has run at least once.
                    Preconditions.CheckState(infoInitialized, StringTable.DecodeString(172075));
                    // Here return the reference directly for internal use. This is okay because
                    // the content of `LanSyncCipher` is immutable.
                    return lanSyncCipher;
                }
            }
        }

        // Returns a copy of byte array of LAN Sync cipher.
        // This method guarantees that the content of internal field will not be affected by
        // any operation made on the returned object.
        public byte[] GetLANSyncCipherOrThrow()
        {
            byte[] cipher = LanSyncCipher;
            if (cipher == null)
            {
                throw new FatalException(StringTable.DecodeString(171791));
            }

            // Returns a copy so the caller can modify it freely.
            byte[] tmpCipher = new byte[cipher.Length];
            cipher.CopyTo(tmpCipher, 0);
            return tmpCipher;
        }

        public String ChannelId
        {
            get
            {
                lock (this)
                {
                    Preconditions.CheckState(infoInitialized, StringTable.DecodeString(172075));
                    return channelId;
                }
            }
        }

        public bool IsPrivate
        {
            get
            {
                lock (this)
                {
                    return isPrivate;
                }
            }
        }

        public String GetChannelIdOrThrow()
        {
            // ChannelId already throws before initialization; this also rejects a null id.
            String channelId = ChannelId;
            if (channelId == null)
            {
                throw new FatalException(StringTable.DecodeString(172154));
            }
            return channelId;
        }

        public PollingContext PollingContext
        {
            get
            {
                return pollingContext;
            }
        }

        public void EnableEventPolling(long latestEventId)
        {
            pollingContext.EnableEventPolling(latestEventId);
        }

        public ReadOnlyCollection<CapsOnPath> PathPerms
        {
            get
            {
                lock (this)
                {
                    Preconditions.CheckState(infoInitialized, StringTable.DecodeString(172249));
                    return pathPerms;
                }
            }
        }

        public bool InitFinished
        {
            get
            {
                lock (this)
                {
                    return infoInitialized;
                }
            }
        }

        // Returns the caps for the given path. ApplicationException will be thrown if
        // no CapsOnPath match the given path.
        public static SandboxACL.Caps GetPathCaps(RenleniaPath nsPath, IList<CapsOnPath> perms)
        {
            // The first entry whose path is an ancestor by server order wins, so list order
            // decides the caps. With no match it throws.
            foreach (CapsOnPath p in perms)
            {
                if (p.Path.IsAncestorOfByServerOrder(nsPath))
                {
                    return p.Caps;
                }
            }

            throw new ApplicationException(StringTable.DecodeString(65846) + perms);
        }

        public SandboxACL.Caps GetPathCaps(RenleniaPath nsPath)
        {
            // The path must belong to this sandbox.
            Preconditions.CheckArgument(Object.Equals(nsPath.Sandbox, sandbox));
            return GetPathCaps(nsPath, PathPerms);
        }

        // Returns true if all sub objects under the directory can
        // be read and wrote. If a directory cannot be read nor wrote,
        // then it's okay, the sub objects under the directory will also be
        // skipped.
        public bool CanReadWriteAllSubObjects([SuppressMessage("Microsoft.Design", "CA1062")]
                                            RenleniaPath dirPath)
        {
            // Scans perms in order. Any entry below dirPath without read-write returns false, and
            // the first entry covering dirPath decides the result. Example with perms [/a/b
            // read-only, /a read-write]: dirPath /a hits /a/b below it and returns false, while
            // /a/c skips /a/b and gets true from /a.
            lock (this)
            {
                foreach (CapsOnPath p in PathPerms)
                {
                    if (dirPath.IsAncestorOf(p.Path))
                    {
                        if (!SandboxACL.HasReadWriteCap(p.Caps))
                        {
                            return false;
                        }
                    }
                    if (p.Path.IsAncestorOfByServerOrder(dirPath))
                    {
                        return SandboxACL.HasReadWriteCap(p.Caps);
                    }
                }
                // Reached only when no entry covers dirPath.
                throw new FatalException(StringTable.DecodeString(65846) + PathPerms);
            }
        }

        // Returns true if the current user can delete the directory with all its descendants.
        // The sub object under the directory will be just skipped without any error report
        // if the user do not have necessary permissions to delete them.
        public bool CanDeleteDirectoryRecursively([SuppressMessage("Microsoft.Design", "CA1062")]
                                                RenleniaPath dirPath)
        {
            // We don't allow user to delete a read-only directory with read-only permission,
            // because the stuff under the directory may disappear without any error report.
            // Consider the following case: The user has deleted some stuff under the directory,
            // if he adds the cap from read-only to read-write, he will lost files without any error.
            return CanReadWriteAllSubObjects(dirPath);
        }

        // Returns if the given path is the ancestor of some readable
        // paths.
        public bool IsAcestorOfReadablePath(RenleniaPath path)
        {
            Preconditions.CheckArgument(Object.Equals(path.Sandbox, sandbox));

            // Returns true as soon as any readable entry lies under the given path.
            foreach (CapsOnPath p in PathPerms)
            {
                if (SandboxACL.HasReadCap(p.Caps))
                {
                    if (path.IsAncestorOf(p.Path))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void SetPermDiffFromDB()
        {
            lock (this)
            {
                permDiffFromDb = true;
            }
        }

        public void SavePermToDB()
        {
            lock (this)
            {
                // Nothing is written when the permissions match the database.
                if (!permDiffFromDb)
                {
                    return;
                }
                List<CapsOnPathBean> permBeans = new List<CapsOnPathBean>(pathPerms.Count);
                foreach (CapsOnPath perm in pathPerms)
                {
                    permBeans.Add(new CapsOnPathBean(perm));
                }
                NSSandboxDAO.PutPathPerms(Name, permBeans);
                // Cleared only after PutPathPerms returns, so a failed write leaves the flag set
                // for another attempt.
                permDiffFromDb = false;
            }
        }

        /// <summary>
        /// Used by SetInfo's ConvertAll to bind each bean to this sandbox.
        /// </summary>
        private CapsOnPath ToCapsOnPath(CapsOnPathBean bean)
        {
            return new CapsOnPath(Name, bean);
        }
    }
}
