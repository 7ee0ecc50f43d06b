using System.Collections;
using System.Collections.Generic;

namespace SyvoNor.DataStructure
{
    /// <summary>
    /// A Bloom filter over a bit array of the given width: Contains never misses an added item
    /// but may report one that was not added.
    /// </summary>
    public class BloomFilter<T>
    {
        private const int HashCount = 3;
        private readonly BitArray bits;
        private readonly IEqualityComparer<T> comparer = EqualityComparer<T>.Default;

        public BloomFilter(int width)
        {
            Utils.Preconditions.CheckArgument(width > 0, "width must be positive");
            bits = new BitArray(width);
        }

        public void Add(T item)
        {
            foreach (int i in Positions(item))
            {
                bits[i] = true;
            }
        }

        public bool Contains(T item)
        {
            foreach (int i in Positions(item))
            {
                if (!bits[i])
                {
                    return false;
                }
            }
            return true;
        }

        public void Clear()
        {
            bits.SetAll(false);
        }

        // Double hashing: position k is h1 + k * h2 modulo the width.
        private IEnumerable<int> Positions(T item)
        {
            int h1 = comparer.GetHashCode(item);
            int h2 = (int)((uint)h1 * 0x9E3779B1u >> 7) | 1;
            for (int k = 0; k < HashCount; k++)
            {
                yield return (int)((uint)(h1 + k * h2) % (uint)bits.Length);
            }
        }
    }
}
