/*
 * Holds local records both as an ordered list and in a path-keyed dictionary. Lookups and removals
 * touch only the dictionary, and GetAllObjects returns the records not yet removed, in their
 * original order.
 */
using SolsaTec.Common;
using SolsaTec.DAO;
using System.Collections.Generic;

namespace SolsaTec.Exe
{
    class ListMapRenleniaObjects
    {
        private readonly List<RenleniaObject> allObjects;
        private readonly Dictionary<RenleniaPath, RenleniaObject> dict;

        internal ListMapRenleniaObjects(List<RenleniaObject> objects)
        {
            allObjects = new List<RenleniaObject>(objects);
            dict = new Dictionary<RenleniaPath, RenleniaObject>();
            foreach (RenleniaObject obj in objects)
            {
                // Add throws on a duplicate path, so each path may appear only once.
                dict.Add(obj.Path, obj);
            }
        }

        internal List<RenleniaObject> GetAllObjects()
        {
            List<RenleniaObject> remaining = new List<RenleniaObject>();
            foreach (RenleniaObject obj in allObjects)
            {
                // RemoveObject touches only dict, so membership there decides what remains.
                if (dict.ContainsKey(obj.Path))
                    remaining.Add(obj);
            }
            return remaining;
        }

        /// <summary>
        /// 获取指定路径的索引对象
        /// </summary>
        internal RenleniaObject GetObject(RenleniaPath path)
        {
            RenleniaObject obj;
            if (dict.TryGetValue(path, out obj))
            {
                return obj;
            }
            return null;
        }

        /// <summary>
        /// 删除指定的对象
        /// </summary>
        internal void RemoveObject(RenleniaObject renleniaObject)
        {
            dict.Remove(renleniaObject.Path);
        }
    }
}
