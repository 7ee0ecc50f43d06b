using System;
using System.Collections.Generic;

namespace SyvoNor.DataStructure
{
    /// <summary>
    /// A map from fixed-length byte keys (e.g. 16-byte hashes) to byte values. Compute follows
    /// the usual rule: the function gets the current value (null when absent) and its result is
    /// stored, or the key removed when it returns null. Not synchronized.
    /// </summary>
    public class CuckooHashMap
    {
        private readonly int keyLength;
        private readonly Dictionary<byte[], byte[]> entries;

        public CuckooHashMap(int keyLength, int initialCapacity)
        {
            Utils.Preconditions.CheckArgument(keyLength > 0 && initialCapacity >= 0);
            this.keyLength = keyLength;
            entries = new Dictionary<byte[], byte[]>(initialCapacity, ByteArrayComparer.Instance);
        }

        public int Size => entries.Count;

        public bool ContainsKey(byte[] key)
        {
            return entries.ContainsKey(CheckKey(key));
        }

        public byte[] Get(byte[] key)
        {
            return entries.TryGetValue(CheckKey(key), out byte[] value) ? value : null;
        }

        public byte[] Compute(byte[] key, Func<byte[], byte[], byte[]> remapping)
        {
            CheckKey(key);
            entries.TryGetValue(key, out byte[] current);
            byte[] updated = remapping(key, current);
            if (updated == null)
            {
                entries.Remove(key);
            }
            else
            {
                entries[key] = updated;
            }
            return updated;
        }

        private byte[] CheckKey(byte[] key)
        {
            Utils.Preconditions.CheckArgument(key != null && key.Length == keyLength, "The key must be {0} bytes", keyLength);
            return key;
        }
    }

    /// <summary>
    /// A set of fixed-length byte keys (e.g. 16-byte command hashes). Not synchronized.
    /// </summary>
    public class CuckooHashSet
    {
        private readonly int keyLength;
        private readonly HashSet<byte[]> entries = new HashSet<byte[]>(ByteArrayComparer.Instance);

        public CuckooHashSet(int keyLength, int initialCapacity)
        {
            Utils.Preconditions.CheckArgument(keyLength > 0 && initialCapacity >= 0);
            this.keyLength = keyLength;
        }

        public bool Add(byte[] key)
        {
            return entries.Add(CheckKey(key));
        }

        public bool Contains(byte[] key)
        {
            return entries.Contains(CheckKey(key));
        }

        public bool Remove(byte[] key)
        {
            return entries.Remove(CheckKey(key));
        }

        public void Clear()
        {
            entries.Clear();
        }

        private byte[] CheckKey(byte[] key)
        {
            Utils.Preconditions.CheckArgument(key != null && key.Length == keyLength, "The key must be {0} bytes", keyLength);
            return key;
        }
    }

    internal sealed class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        public static readonly ByteArrayComparer Instance = new ByteArrayComparer();

        public bool Equals(byte[] x, byte[] y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null || x.Length != y.Length)
            {
                return false;
            }
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(byte[] obj)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (byte b in obj)
                {
                    hash = (hash ^ b) * 16777619;
                }
                return hash;
            }
        }
    }
}
