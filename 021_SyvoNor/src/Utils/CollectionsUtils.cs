using System.Collections.Generic;

namespace SyvoNor.Utils
{
    public static class CollectionsUtils
    {
        /// <summary>
        /// Removes from list every element that toRemove contains.
        /// </summary>
        public static void RemoveAll<T>(List<T> list, IEnumerable<T> toRemove)
        {
            var set = new HashSet<T>(toRemove);
            list.RemoveAll(set.Contains);
        }
    }
}
