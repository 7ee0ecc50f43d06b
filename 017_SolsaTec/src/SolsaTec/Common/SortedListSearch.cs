using System;
using System.Collections.Generic;

namespace SolsaTec.Common
{
    /// <summary>
    /// Binary search of a list kept sorted by a key of its items. Like List.BinarySearch, the result
    /// is the index of a match, or the bitwise complement of the index where the key would go.
    /// </summary>
    internal static class SortedListSearch
    {
        public static int BinarySearch<T, TKey>(this List<T> list, Func<T, TKey> keySelector, TKey key, IComparer<TKey> comparer)
        {
            return Search(list, item => comparer.Compare(keySelector(item), key));
        }

        public static int BinarySearch<T>(this List<T> list, Func<T, string> keySelector, ReadOnlySpan<char> key, StringComparison comparison)
        {
            var keyString = key.ToString();
            return Search(list, item => string.Compare(keySelector(item), keyString, comparison));
        }

        private static int Search<T>(List<T> list, Func<T, int> compareToKey)
        {
            int low = 0;
            int high = list.Count - 1;
            while (low <= high)
            {
                int middle = low + (high - low) / 2;
                int order = compareToKey(list[middle]);
                if (order == 0)
                {
                    return middle;
                }
                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return ~low;
        }
    }
}
