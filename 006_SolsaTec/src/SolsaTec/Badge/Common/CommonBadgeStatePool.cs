/*
 * Keeps one BadgeState per document path in a concurrent dictionary and manages its lifetime.
 * TryCreate checks the path's lock status, builds a state whose feature flags come from the lock
 * info and the current user, stores it under the path and marks it valid. Remove takes the state
 * out, releases its document interop and marks it invalid. Lookups go either straight by path or
 * by scanning every stored state for a matching sandbox id and path.
 */
using SolsaTec;
using SolsaTec.Badge.Common.DocumentInterop;
using SolsaTec.Badge.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace SolsaTec.Badge.Common
{
    public class CommonBadgeStatePool : IBadgeStatePool
    {
        /// <summary>
        /// Keyed by document path; ConcurrentDictionary allows concurrent reads and writes, and no
        /// other lock guards the pool.
        /// </summary>
        protected readonly ConcurrentDictionary<string,BadgeState> _badgeStates = new ConcurrentDictionary<string,BadgeState>();


        public IEnumerable<string> FilePaths => _badgeStates.Keys.Where(c=>c != null);
        public bool IsEmpty => _badgeStates.Count == 0;
        public IEnumerable<BadgeState> States => _badgeStates.Values;


        public virtual bool TryGet(string filePath, out BadgeState? state)
        {
            return _badgeStates.TryGetValue(filePath,out state);
        }


        public bool TryGet(long sandboxId, string nsPath, out BadgeState? state)
        {
            // Linear scan over all values that returns the first match; if two states share the
            // same sandbox id and path, which one is returned depends on dictionary enumeration
            // order.
            state = _badgeStates.Values.FirstOrDefault(c =>{
                return c.RenleniaFile.SandboxId == sandboxId && c.RenleniaFile.RenleniaPath == nsPath;
            });
            return state != null;
        }

        public bool Remove(string filePath)
        {
            if (_badgeStates.TryRemove(filePath,out var value))
            {
                // The interop is released before the state is marked invalid, so anyone still
                // holding the removed state can check IsValid.
                value.DocumentInterop?.Release();
                value.IsValid = false;
                return true;
            }
            return false;
        }

        public bool TryCreate(string filePath, IDocumentInterop interop,out BadgeState? state)
        {
            state = null;
            var status = filePath.GetDocumentLockedStatus(out var lockInfo);
            // An invalid status returns false with state null and leaves the pool unchanged.
            if (status == LockedStatus.invalid)
            {
                return false;
            }
            state = CreateBadgeState(filePath,interop, lockInfo, status);
            // Adds the entry, or replaces any existing state for this path.
            _badgeStates[filePath] = state;
            state.IsValid = true;
            return true;
        }



        protected static BadgeState CreateBadgeState(string filePath, IDocumentInterop interop, GrpcLockInfo? lockInfo, LockedStatus lockedStatus)
        {
            var res = new BadgeState()
            {
                DocumentPath = filePath,
                DocumentInterop = interop
            };
            // Online editing comes from the global manager setting and the category from the path,
            // whatever the lock state.
            res.Features.CanOnlineEdit = BadgeManager.Instance.OnLineEditEnabled;
            res.Features.DocumentCategory  = filePath.GetDocumentCategory();
            res.Features.LockedStatus = lockedStatus;
            // If the lock info fails the validity check, IsLockedBySelf, IsEditor and Locker keep
            // their defaults.
            if(lockInfo.IsLockInfoValid())
            {
#pragma warning disable CS8602 // 解引用可能出现空引用。
                // Ordinal, case-sensitive comparison, so "Alice" and "alice" count as different
                // users.
                res.Features.IsLockedBySelf = lockInfo.UserName.Equals(BadgeManager.Instance.CurrentUser.UserName, StringComparison.Ordinal);
                res.Features.IsEditor = lockInfo.CurrentBadgeIsEditor();
                if (!res.Features.IsEditor)
                {
                    // Locker is recorded only when the current badge is not the editor.
                    res.Locker = new BadgeMember(lockInfo.UserName,lockInfo.NickName,lockInfo.MachineName);
                }
#pragma warning restore CS8602 // 解引用可能出现空引用。
            }
            return res;
        }
    }
}
