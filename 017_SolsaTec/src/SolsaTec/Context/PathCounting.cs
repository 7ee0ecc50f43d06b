/*
 * Keeps a reference count for each path, plus a count of the child entries that sit directly below
 * it, in a hash map keyed by a 16-byte Blake2s digest of the canonical path string. Adding a path
 * bumps its own count. It then walks parent by parent, creating missing ancestor entries, until it
 * reaches an ancestor that already exists. Removal reverses this walk and drops entries whose two
 * counts both reach zero. The query methods read these counts to answer exact, prefix and ancestor
 * questions. A ReaderWriterLockSlim guards every map access: writes take it for the whole walk,
 * and reads take it per lookup.
 */
using Blake2Fast;
using SolsaTec.Common;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using System;
using System.Text;
using System.Threading;

namespace SolsaTec.Context
{
    /// <summary>
    /// 通过混淆hash表实现了一个存储Renlenia路径及计数的数据结构，
    /// 用于解决冗余的Path比较问题，根据应用的特点可以分为两种场景：
    /// 1. 查找是否存在完全一致的路径：HasSelf()（用于查询是否suspend某路径）
    /// 2. 查找是否存在较长路径（以查询路径为前缀）或较短路径（查询路径是若干个数据库中已有路径的父路径）：HasSelfOrDescendants(), HasAncestorSelfOrDescendants()
    /// 
    /// 在此确认一种冗余路径的极端情况：已知数据库中存在以下记录
    /// /1/2/3/文件
    /// 查询路径为/1/2/，返回 true
    /// 查询路径为/1/2/3/4/文件2 返回 false
    /// </summary>
    public class PathCounting
    {
        /// <summary>
        /// Maps a path digest to two packed varints. The first is the number of direct child
        /// entries in the map. The second is how many times this exact path was added.
        /// </summary>
        private readonly CuckooHashMap m_storage = new CuckooHashMap(16, 16);
        /// <summary>
        /// Held in write mode for a whole add or remove walk, so that the parent chain is updated
        /// as one step relative to other callers of this class.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim();

        public PathCounting() { }


        /// <summary>
        /// Shared values for a freshly added path (0 children, added once) and for a freshly
        /// created ancestor (1 child, never added itself).
        /// </summary>
        private static readonly byte[] COUNT_ZERO_ONE = EncodeCounts(count: 0, subDirectoryCount: 1);
        private static readonly byte[] COUNT_ONE_ZERO = EncodeCounts(count: 1, subDirectoryCount: 0);

        /// <summary>
        /// Builds the key text as "/" + sandbox ID, followed by the lower-cased path, or nothing
        /// for the root. Paths that differ only in case therefore share one entry, and the sandbox
        /// ID becomes the top segment at which parent walks stop.
        /// </summary>
        private string GetCanonicalPath(RenleniaPath np)
        {
            string name = np.IsRoot ? string.Empty : np.ToRenleniaPath().ToLower();
            return "/" + np.Sandbox.ID + name;
        }
        /// <summary>
        /// Writes count and then subDirectoryCount as consecutive varints into an array sized
        /// exactly from VarIntSize. The state check confirms that the two writes filled it.
        /// </summary>
        internal static byte[] EncodeCounts(int count, int subDirectoryCount)
        {
            int count_varint = VarInt.VarIntSize(count);
            int subdir_varint = VarInt.VarIntSize(subDirectoryCount);
            var result = new byte[count_varint + subdir_varint];
            int consumed = VarInt.PutVarInt(count, result, 0);
            consumed = VarInt.PutVarInt(subDirectoryCount, result, consumed);
            Preconditions.CheckState(consumed == (count_varint + subdir_varint));
            return result;
        }
        /// <summary>
        /// Reads the two varints back into [count, subDirectoryCount]. It throws if any bytes are
        /// left over, so a stored value must hold exactly two varints.
        /// </summary>
        internal static int[] DecodeCounts(byte[] packedData)
        {
            var result = new int[2];
            int consumedBytes = VarInt.GetVarInt(packedData, 0, result, 0);
            consumedBytes = VarInt.GetVarInt(packedData, consumedBytes, result, 1);
            Preconditions.CheckState(consumedBytes == packedData.Length);
            return result;
        }
        /// <summary>
        /// Reads only the leading varint and does not check the total length.
        /// </summary>
        internal static int DecodeFirstCount(byte[] packedData)
        {
            var result = new int[1];
            VarInt.GetVarInt(packedData, 0, result, 0);
            return result[0];
        }
        /// <summary>
        /// Uses the offset returned by the first read to skip the leading varint, then decodes the
        /// second one. It requires that this read ends exactly at the end of the array.
        /// </summary>
        internal static int DecodeSecondCount(byte[] packedData)
        {
            var result = new int[1];
            int consumenBytes = VarInt.GetVarInt(packedData, 0);
            consumenBytes = VarInt.GetVarInt(packedData, consumenBytes, result, 0);
            Preconditions.CheckState(consumenBytes == packedData.Length);
            return result[0];
        }
        /// <summary>
        /// The map holds only this digest of the UTF-8 path, so lookups must rebuild the same
        /// canonical string to find an entry.
        /// </summary>
        private byte[] GetSettingHash(string path)
        {
            var data = Encoding.UTF8.GetBytes(path);
            return Blake2s.ComputeHash(16, data);
        }
        /// <summary>
        /// Example on an empty map, adding "/1/a/b": "/1/a/b" becomes (0,1), then "/1/a" and "/1"
        /// each become (1,0), and the walk stops because the last '/' of "/1" is at index 0. The
        /// method returns 1. Adding "/1/a/c" next creates (0,1) and then finds "/1/a" present, so
        /// it becomes (2,0) and the walk stops there. Adding "/1/a/b" again makes it (0,2) and
        /// returns 2 without touching any ancestor.
        /// </summary>
        private int AddPathImpl(string pathString)
        {
            bool isOriginal = true;
            int newCount = 0;
            // Set inside the lambda once an existing entry was updated. Ancestors above an
            // existing entry already count it, so the walk ends there.
            bool _ = false;

            m_lock.EnterWriteLock();
            try
            {
                byte[] key;
                while (true)
                {
                    key = GetSettingHash(pathString);
                    m_storage.Compute(key, (_k, v) =>
                    {
                        if (v == null)
                        {
                            // The first Compute call of the walk always targets the path itself.
                            // It records one addition, and the return value becomes 1.
                            if (isOriginal)
                            {
                                isOriginal = false;
                                newCount = 1;
                                return COUNT_ZERO_ONE;
                            }
                            else
                            {
                                // A new ancestor starts with one child entry, the one just created
                                // below it. Its flag stays false, so the walk continues to its
                                // parent.
                                return COUNT_ONE_ZERO;
                            }
                        }
                        else
                        {
                            var count_subdir = DecodeCounts(v);
                            int count = count_subdir[0];
                            int subDirCount = count_subdir[1];
                            // An existing entry for the added path only gains an addition. Its
                            // parent already counts it as a child.
                            if (isOriginal)
                            {
                                isOriginal = false;
                                subDirCount += 1;
                                newCount = subDirCount;
                            }
                            else
                            {
                                count += 1;
                            }
                            _ = true;   // 任何情况下都有修改数据库
                            return EncodeCounts(count, subDirCount);
                        }
                    });
                    if (_)
                    {
                        break;    // 成功添加当前记录则退出循环
                    }
                    // Strips the last segment. A string whose only '/' is at index 0, such as
                    // "/1", has no parent, so the walk ends.
                    if (pathString.LastIndexOf('/') > 0)
                    {
                        pathString = pathString.Substring(0, pathString.LastIndexOf('/'));   // 上一层
                    }
                    else
                    {
                        break;  // isOriginal == false;
                    }
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
            // Every add sets newCount to at least 1 in its first Compute call, so zero here means
            // that call never ran the lambda as expected.
            if (newCount <= 0)
            {
                throw new InvalidOperationException($"InternalError: return count == {newCount}, pathString == {pathString}");
            }

            return newCount;
        }
        /// <summary>
        /// 增加path记录的同时向所有祖先加上子目录信息
        /// 返回值为增加path记录后path的子目录数目
        /// 返回值大于0表示增加了一条独立的记录
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal int AddKey(string path)
        {
            return AddPathImpl(path);
        }

        /// <summary>
        /// 增加path记录的同时向所有祖先加上子目录信息
        /// 返回值为增加path记录后path的子目录数目
        /// 返回值大于0表示增加了一条独立的记录
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public int AddPath(RenleniaPath path)
        {
            return AddPathImpl(GetCanonicalPath(path));
        }

        /// <summary>
        /// Mirrors the add walk. The path's own addition count is decremented first. Whenever an
        /// entry drops to (0,0), the lambda returns null, and the next iteration decrements the
        /// parent's child count. The walk ends at the first entry that still has a nonzero count.
        /// Example: after adding only "/1/a/b", removing it clears "/1/a/b", "/1/a" and "/1" in
        /// turn, and returns 0.
        /// </summary>
        private int RemovePathImpl(string pathString)
        {
            bool isOriginal = true;
            int newCount = 0;
            bool isDone = false;
            string originalPath = pathString;

            m_lock.EnterWriteLock();
            try
            {
                while (true)
                {
                    byte[] key = GetSettingHash(pathString);
                    m_storage.Compute(key, (_k, v) =>
                    {
                        if (v == null)
                        {
                            // A missing entry at any step throws. The write lock is still released
                            // in the finally block.
                            throw new InvalidOperationException($"移除的条目不存在：{originalPath}");
                        }
                        else
                        {
                            var count_subdir = DecodeCounts(v);
                            int count = count_subdir[0];
                            int subDirCount = count_subdir[1];
                            if (isOriginal)
                            {
                                isOriginal = false;
                                // The exact path must have been added at least once. An entry that
                                // exists only as an ancestor cannot be removed this way.
                                if (subDirCount == 0)
                                {
                                    throw new InvalidOperationException($"移除的条目计数不对劲：{originalPath}");
                                }
                                subDirCount -= 1;
                                newCount = subDirCount;
                                if (count == 0 && subDirCount == 0)
                                {
                                    return null;   // 修改后为空则删除
                                }
                                else
                                {
                                    isDone = true;
                                    return EncodeCounts(count, subDirCount);
                                }
                            }
                            else
                            {
                                // A parent reached here lost one child entry, so its child count
                                // must be positive.
                                if (count == 0)
                                {
                                    throw new InvalidOperationException($"移除的条目计数不对劲： {originalPath}");
                                }
                                count -= 1;
                                if (count == 0 && subDirCount == 0)
                                {
                                    return null;
                                }
                                else
                                {
                                    isDone = true;
                                    return EncodeCounts(count, subDirCount);
                                }
                            }
                        }
                    });
                    if (isDone)
                    {
                        break;
                    }
                    // Same stop rule as adding: the walk ends at a path whose only '/' is at index
                    // 0.
                    var parentLen = pathString.LastIndexOf('/');
                    if (parentLen > 0)
                    {
                        pathString = pathString.Substring(0, parentLen);   // 上一层
                    }
                    else
                    {
                        break;
                    }
                };
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
            // newCount is the path's remaining addition count, which is never negative after the
            // zero check above.
            if (newCount < 0)
            {
                throw new InvalidOperationException($"InternalError: return count == {newCount}, pathString == {pathString}");
            }

            return newCount;
        }
        /// <summary>
        /// 返回删除后该路径的子目录数
        /// 返回值大于0表示删除该记录后仍然存在多个子目录，
        /// 返回值等于0表示该路径不存在子路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal int RemoveKey(string path)
        {
            return RemovePathImpl(path);
        }
        public int RemovePath(RenleniaPath path)
        {
            return RemovePathImpl(GetCanonicalPath(path));
        }

        /// <summary>
        /// 查询是否存在完全匹配给定路径的条目
        /// 如果存在，返回true，
        /// 不存在，返回false
        /// 多用于暂停操作，注意这种操作可以暂停 /a/，即使数据库中存在 /a/b/
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal bool HasSelfKey(string path)
        {
            // True only if the exact path was added. An entry that exists merely as an ancestor of
            // stored paths returns false.
            var key = GetSettingHash(path);
            m_lock.EnterReadLock();
            try
            {
                byte[] val = m_storage.Get(key);
                if (val == null)
                {
                    return false;
                }
                else
                {
                    var cntSubdir = DecodeCounts(val);
                    return cntSubdir[1] > 0;
                }
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
        public bool HasSelf(RenleniaPath nsPath)
        {
            return HasSelfKey(GetCanonicalPath(nsPath));
        }

        /// <summary>
        /// 是否存在本身或其后代的条目
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool HasSelfOrDescendantsImpl(string path)
        {
            // Any entry means the path was added itself or lies above an added path, because
            // adding creates every missing ancestor entry.
            var key = GetSettingHash(path);
            m_lock.EnterReadLock();
            try
            {
                return m_storage.ContainsKey(key);
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }

        internal bool ContainsKey(string path)
        {
            return HasSelfOrDescendantsImpl(path);
        }

        public bool HasSelfOrDescendants(RenleniaPath path)
        {
            return HasSelfOrDescendantsImpl(GetCanonicalPath(path));
        }

        /// <summary>
        /// 自上而下查找是否已经存在路径或其上层路径record_of_matching_path
        /// record_of_matching_path/
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool HasAncestorsSelfOrDescendantsImpl(string path)
        {
            // Checks each proper prefix from the top down, then the full path. Example: for
            // "/1/a/b" it looks up "/1" and "/1/a", then calls ContainsKey("/1/a/b"). A missing
            // prefix means nothing is stored at or below it, so the answer is false. A prefix that
            // was itself added means an ancestor is stored, so the answer is true.
            int fromIndex = 0;
            for (;;)
            {
                // Starting one past the previous '/' skips the leading slash. The clamp keeps the
                // start index within the string, so for "/1/a/" the search starts at 5 and returns
                // -1 instead of throwing.
                fromIndex = Math.Min(fromIndex + 1, path.Length);
                int index = path.IndexOf('/', fromIndex);
                if (index < 0)
                    break;
                fromIndex = index;
                byte[] key = GetSettingHash(path.Substring(0, index));
                // The read lock is taken per prefix and released by the finally block, even when
                // the loop returns early.
                m_lock.EnterReadLock();

                try
                {
                    byte[] val = m_storage.Get(key);
                    if (val == null)
                    {
                        return false;
                    }
                    else   // v != null
                    {
                        int subDirCnt = DecodeSecondCount(val);
                        if (subDirCnt > 0)
                            return true;
                    }
                }
                finally
                {
                    m_lock.ExitReadLock();
                }
            }
            // No stored ancestor was found, so the result depends on whether the full path or
            // something below it exists.
            return HasSelfOrDescendantsImpl(path);
        }

        internal bool HasAncestorKey(string path)
        {
            return HasAncestorsSelfOrDescendantsImpl(path);
        }

        public bool HasAncestorsSelfOrDescendants(RenleniaPath path)
        {
            return HasAncestorsSelfOrDescendantsImpl(GetCanonicalPath(path));
        }

        /// <summary>
        /// Reports the map's entry count, which includes the ancestor entries created during adds.
        /// One added "/1/a/b" therefore makes three entries.
        /// </summary>
        public int Size
        {
            get
            {
                m_lock.EnterReadLock();
                try
                {
                    return m_storage.Size;
                }
                finally
                {
                    m_lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Goes through Size, so it also takes the read lock.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Size == 0;
            }
        }

        public override string ToString()
        {
            return $"PathCounting {m_storage}";
        }
    }
}
