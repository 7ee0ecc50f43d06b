// Stand-in for Prism.Core's collection helper (Prism is not served here): AddRange on any collection.
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
            return collection;
        }
    }
}
