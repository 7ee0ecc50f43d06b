using System;
using System.Collections.Generic;

namespace SyvoNor.DataStructure
{
    /// <summary>
    /// Values stored under file-system paths, one trie node per path segment ('\' or '/'
    /// separated, case-insensitive), answering ancestor and descendant questions.
    /// </summary>
    public class PathTrie<T> where T : class
    {
        private static readonly char[] Separators = { '\\', '/' };

        private sealed class Node
        {
            public readonly Dictionary<string, Node> Children = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
            public T Value;
        }

        private readonly Node root = new Node();

        private static string[] Split(string path)
        {
            return path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Put(string path, T value)
        {
            Node node = root;
            foreach (string segment in Split(path))
            {
                if (!node.Children.TryGetValue(segment, out Node child))
                {
                    child = new Node();
                    node.Children[segment] = child;
                }
                node = child;
            }
            node.Value = value;
        }

        /// <summary>
        /// The value stored under exactly this path, or null.
        /// </summary>
        public T Get(string path)
        {
            Node node = Find(path);
            return node?.Value;
        }

        /// <summary>
        /// Removes the value of exactly this path (and the nodes left empty); false when none.
        /// </summary>
        public bool Remove(string path)
        {
            return Remove(root, Split(path), 0);
        }

        private static bool Remove(Node node, string[] segments, int depth)
        {
            if (depth == segments.Length)
            {
                if (node.Value == null)
                {
                    return false;
                }
                node.Value = null;
                return true;
            }
            if (!node.Children.TryGetValue(segments[depth], out Node child) || !Remove(child, segments, depth + 1))
            {
                return false;
            }
            if (child.Value == null && child.Children.Count == 0)
            {
                node.Children.Remove(segments[depth]);
            }
            return true;
        }

        /// <summary>
        /// True when the path itself or one of its ancestors has a value.
        /// </summary>
        public bool PrefixMatch(string path)
        {
            Node node = root;
            if (node.Value != null)
            {
                return true;
            }
            foreach (string segment in Split(path))
            {
                if (!node.Children.TryGetValue(segment, out node))
                {
                    return false;
                }
                if (node.Value != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the path is related to a stored path either way: it or an ancestor has a
        /// value, or some path below it has one.
        /// </summary>
        public bool FullyAssociateMatch(string path)
        {
            if (PrefixMatch(path))
            {
                return true;
            }
            Node node = Find(path);
            return node != null && node.Children.Count > 0;
        }

        private Node Find(string path)
        {
            Node node = root;
            foreach (string segment in Split(path))
            {
                if (!node.Children.TryGetValue(segment, out node))
                {
                    return null;
                }
            }
            return node;
        }
    }
}
