/*
 * Builds two ordered tries over the same path rules, one matching segment names exactly and one
 * ignoring case, and answers capability questions about a path from them. The constructor seeds
 * both roots from the root rule and then inserts every other rule. Each node keeps its own caps
 * plus flags recording whether any rule at or below it grants or lacks read and write. Lookups
 * walk a path one segment at a time and stop at the first missing child, so a miss yields the
 * deepest matched ancestor. The query methods pick a trie from their case-sensitivity arguments
 * and combine subtree flags with the caps of the matched node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renlenia.Common;
using SyvoNor.Utils;
using static Renlenia.Common.SandboxACL;

namespace SolsaTec.Common
{
    /// <summary>
    /// 缓存指定路径的Caps及其附带权限，并提供SandboxAcl的规则检验、Caps查询等方法
    /// </summary>
    /// <seealso cref="SandboxACL" />
    public partial class PathCapsTrie
    {
        /// <summary>
        /// Both tries hold the same rules; the case-sensitive one supplies a path's caps, while the
        /// case-insensitive one merges names differing only in case, so its flags cover every
        /// spelling.
        /// </summary>
        private readonly CaseSensitiveTrieNode caseSensitiveRoot;
        private readonly CaseInsensitiveTrieNode caseInsensitiveRoot;

        /// <summary>
        /// 根据指定路径集构建 PathCapsTrie 对象
        /// </summary>
        public PathCapsTrie(IReadOnlyList<CapsOnPath> capsOnPathDescendingOrder)
        {
            // The last entry is taken as the root rule; an empty list makes Last throw before the
            // root check runs.
            var rootCaps = capsOnPathDescendingOrder.Last();
            Preconditions.CheckArgument(rootCaps.Path.IsRoot, "Root path must be in the caps list, but found" + " {0}", rootCaps.Path);
            caseSensitiveRoot = new CaseSensitiveTrieNode("", rootCaps.Caps);  // Initialize root caps
            caseSensitiveRoot.UpdateCapFlags(rootCaps.Caps);  // Initialize root rights

            caseInsensitiveRoot = new CaseInsensitiveTrieNode("", rootCaps.Caps);
            caseInsensitiveRoot.UpdateCapFlags(rootCaps.Caps);

            // Walks backwards from the entry just before the root to the first, so rules are
            // inserted in the reverse of the given order.
            for (var i = capsOnPathDescendingOrder.Count - 2; i >= 0; i--)
            {
                var pathCaps = capsOnPathDescendingOrder[i];
                RegisterPath(pathCaps);
            }

            // Nothing modifies the tries after construction, so spare list capacity is released in
            // every node.
            TrimExcess(caseSensitiveRoot);
            TrimExcess(caseInsensitiveRoot);
        }

        /// <summary>
        /// Adds the path to both trees with its caps. A missing ancestor is added with the caps of
        /// its parent; every node on the way records the path's caps in its read and write flags.
        /// </summary>
        private void RegisterPath(CapsOnPath pathCaps)
        {
            var segments = pathCaps.Path.SplitRenleniaPath();
            caseSensitiveRoot.AddPath(segments, pathCaps.Caps);
            caseInsensitiveRoot.AddPath(segments, pathCaps.Caps);
        }

        /// <summary>
        /// Recurses once per node, so stack depth equals the depth of the deepest registered path.
        /// </summary>
        private static void TrimExcess(TrieNode rep)
        {
            rep.TrimChildren();
            foreach (var child in rep.Children)
            {
                TrimExcess(child);
            }
        }

        /// <summary>
        /// 查找指定路径的所属节点
        /// </summary>
        private MatchResult LocatePath(RenleniaPath nsPath, bool caseNeutral)
        {
            var rep = caseNeutral ? caseInsensitiveRoot : (TrieNode)caseSensitiveRoot;

            var exactMatch = true;
            // Each matched segment moves one level down; the first segment with no child ends the
            // walk and marks the match as partial. An empty path stays at the root and counts as
            // exact.
            foreach (var seg in nsPath.SplitRenleniaPathAsSpan())
            {
                var nextRep = rep.FindChild(seg);
                if (nextRep != null)
                {
                    rep = nextRep;
                }
                else
                {
                    exactMatch = false;
                    break;
                }
            }

            return new MatchResult(rep, exactMatch);
        }

        /// <summary>
        /// Same walk as LocatePath, but without the exact-match flag.
        /// </summary>
        private TrieNode LocateLongestMatch(RenleniaPath nsPath, bool caseNeutral)
        {
            var rep = caseNeutral ? caseInsensitiveRoot : (TrieNode)caseSensitiveRoot;
            foreach (var seg in nsPath.SplitRenleniaPathAsSpan())
            {
                var nextRep = rep.FindChild(seg);
                if (nextRep == null)
                {
                    break; // exact match failed
                }

                rep = nextRep;
            }

            return rep;
        }

        /// <summary>
        /// 助手方法：返回指定路径的Caps，如果没有则返回最近祖先的Caps。不会返回null
        /// </summary>
        public Caps GetPathCaps(RenleniaPath nsPath)
        {
            // Always walks the case-sensitive trie. Implicit nodes copy their parent's caps, so
            // with /a and /a/b/x registered, a query for /a/b/c stops at the implicit /a/b and
            // returns the caps of /a.
            return LocateLongestMatch(nsPath, caseNeutral: false).Caps;
        }

        /// <summary>
        /// 检查指定目录的子树是否全都有RW权限，目录本身没有要求
        /// </summary>
        /// <returns><see langword="true" /> 如果指定的目录都有RW权限</returns>
        public bool IsAllExplicitDescendantsRW(RenleniaPath dirNsPath, bool localFsCaseSensitive = false)
        {
            // On a case-insensitive file system the subtree check uses the case-insensitive trie,
            // so rules in any spelling count. IsReadWriteOnly fails if any rule at or below the
            // node lacked read or write.
            var caseCode = LocatePath(dirNsPath, !localFsCaseSensitive);
            // 如果精确匹配到该目录，但其规则并非全为RW权限，则不具备RW权限
            var caps = caseCode.LongestMatch;
            if (caseCode.ExactMatch && !caps.IsReadWriteOnly())
            {
                return false;
            }

            // The directory's own caps always come from the case-sensitive trie; on a
            // case-sensitive file system the node already found is from that trie and is reused.
            caps = localFsCaseSensitive
                ? caseCode.LongestMatch
                : LocateLongestMatch(dirNsPath, caseNeutral: false);
            return SandboxACL.HasReadWriteCap(caps.Caps);
        }
        /// <summary>
        /// 检查指定目录是否是权限树上任一可读路径的祖先
        /// </summary>
        /// <returns> true 如果该路径是权限树上任一可读路径的祖先，否则 false</returns>
        public bool IsAncestorOfExplicitReadablePath(RenleniaPath dirNsPath, bool serverOrder, bool localFSCaseSensitive = false)
        {
            // When true, the case-insensitive trie is walked. With only /a/B readable under a
            // non-readable root, /a/b matches the /a/B node and returns true. With
            // localFSCaseSensitive set, the walk stops at /a, and the root's caps copied there
            // give false.
            var matchFullyAndCaseSensitively = !serverOrder && !localFSCaseSensitive;
            var locateResult = LocatePath(dirNsPath, caseNeutral: matchFullyAndCaseSensitively);
            var caps = locateResult.LongestMatch;
            if (locateResult.ExactMatch)
            {
                if (caps.HasExplicitRead())
                {
                    return true;
                }
            }

            // Reached when the walk missed or nothing readable lies below the node; the answer
            // then rests on the caps of the deepest case-sensitive match.
            caps = matchFullyAndCaseSensitively ? LocateLongestMatch(dirNsPath, false) : caps;
            return SandboxACL.HasReadCap(caps.Caps);
        }

        /// <summary>
        /// 检查指定目录是否是权限树上任一可写路径的祖先
        /// </summary>
        /// <param name="localFSCaseSensitive">指示当前操作系统文件系统是否是大小写敏感的</param>
        /// <returns>true 如果该路径是权限树上任一可写路径的祖先，否则false</returns>
        public bool IsAncestorOfExplicitWritablePath(RenleniaPath dirNsPath, bool serverOrder, bool localFSCaseSensitive = false)
        {
            // Mirrors the readable check, using write flags and HasWriteCap, and the same argument
            // combination selects the case-insensitive trie.
            var matchFullyAndCaseSensitively = !serverOrder && !localFSCaseSensitive;

            var res = LocatePath(dirNsPath, caseNeutral: matchFullyAndCaseSensitively);
            var caps = res.LongestMatch;
            if (res.ExactMatch)
            {
                if (caps.HasExplicitWrite())
                {
                    return true;
                }
            }
            caps = matchFullyAndCaseSensitively ? LocateLongestMatch(dirNsPath, false) : caps;
            return SandboxACL.HasWriteCap(caps.Caps);
        }

        /// <summary>
        /// A trie node holding its caps, children sorted by name under its own comparer, and flags
        /// summarising the rules recorded at or below it.
        /// </summary>
        private abstract class TrieNode
        {
            private readonly bool caseNeutral;
            private readonly string name;
            private readonly Caps caps;
            private readonly List<TrieNode> children;
            /// <summary>
            /// seen flags are set when some recorded rule grants the right and unseen flags when
            /// some rule lacks it; both can be true at once.
            /// </summary>
            private bool seenRead;
            private bool seenWrite;
            private bool unseenRead;
            private bool unseenWrite;

            protected abstract TrieNode CreateChild(string name, Caps caps);

            protected TrieNode(string name, Caps caps, bool caseNeutral)
            {
                this.name = name;
                this.caps = caps;
                this.caseNeutral = caseNeutral;
                this.children = new List<TrieNode>();
            }

            private static readonly Func<TrieNode, string> NameSelector = r => r.name;

            internal Caps Caps => caps;

            internal List<TrieNode> Children => children;

            /// <summary>
            /// Keeps children sorted so FindChild can binary-search them. If a child with the same
            /// name already exists under this node's comparer, it is kept and the candidate is
            /// dropped.
            /// </summary>
            internal TrieNode GetOrAddChild(TrieNode child)
            {
                var index = children.BinarySearch(NameSelector, child.name, CreateNameComparer());

                if (index < 0)
                {
                    // A negative result encodes the insertion point as -(index+1): -3 means insert
                    // at index 2, which keeps the list sorted.
                    children.Insert(-1 * (index + 1), child);
                    return child;
                }
                else
                {
                    var exactChild = children[index];
                    exactChild.MergeFrom(child);
                    return exactChild;
                }
            }

            /// <summary>
            /// Called once per rule passing through the node, so the flags accumulate and are never
            /// cleared.
            /// </summary>
            internal void UpdateCapFlags(Caps newCaps)
            {
                var read = SandboxACL.HasReadCap(newCaps);
                var write = SandboxACL.HasWriteCap(newCaps);
                if (read)
                {
                    seenRead = true;
                }
                else
                {
                    unseenRead = true;

                }

                if (write)
                {
                    seenWrite = true;
                }
                else
                {
                    unseenWrite = true;
                }
            }

            /// <summary>
            /// Insertion and FindChild must order names the same way or binary search would miss
            /// children; both follow caseNeutral.
            /// </summary>
            private StringComparer CreateNameComparer() => caseNeutral ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

            private bool IsLeaf => children.Count <= 0;

            /// <summary>
            /// Candidates come straight from CreateChild with no children, so the leaf check holds
            /// for AddPath. In the case-insensitive trie the existing node keeps its caps. In the
            /// case-sensitive trie differing caps fail the argument check; for an intermediate
            /// segment the candidate carries the parent's caps, so the existing node must hold
            /// those.
            /// </summary>
            private void MergeFrom(TrieNode other)
            {
                Preconditions.CheckArgument(other.IsLeaf, "Parar " + name + "-erM-gr-frm" + other);
                Preconditions.CheckArgument(this.caseNeutral == other.caseNeutral);
                if (caseNeutral)
                {
                    return;
                }
                Preconditions.CheckArgument(caps == other.caps, name + " Caps conflict!  And I'm almost caseNeutral:" + caseNeutral);
            }


            /// <summary>
            /// Uses the same ordering as CreateNameComparer and returns null when no child matches.
            /// </summary>
            internal TrieNode FindChild(ReadOnlySpan<char> name)
            {
                var compareType = caseNeutral ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                var index = children.BinarySearch(NameSelector, name, compareType);
                return index >= 0 ? children[index] : null;
            }

            internal void TrimChildren() => children.TrimExcess();

            internal void AddPath(string[] segments, Caps pathCaps)
            {
                // The node AddPath is called on, the root, records the rule as well, so the root's
                // flags cover every rule.
                UpdateCapFlags(pathCaps);
                var rep = this;
                for (var i = 0; i < segments.Length; i++)
                {
                    var last = i == segments.Length - 1;
                    // Only the final segment gets the rule's caps, while missing ancestors copy
                    // their parent's. Registering /a/b under a root with caps R creates /a with R
                    // and b with the rule's caps. The returned node may be an existing one, whose
                    // flags are then updated.
                    rep = rep.GetOrAddChild(rep.CreateChild(segments[i], last ? pathCaps : rep.Caps));
                    rep.UpdateCapFlags(pathCaps);
                }
            }

            /// <summary>
            /// True only if every rule recorded at or below this node granted both read and write.
            /// </summary>
            internal bool IsReadWriteOnly() => !unseenRead && !unseenWrite;
            internal bool HasExplicitRead() => this.seenRead;
            internal bool HasExplicitWrite() => this.seenWrite;
        }

        private class CaseInsensitiveTrieNode : TrieNode
        {
            public CaseInsensitiveTrieNode(string name, Caps caps) : base(name, caps, true)
            {
            }

            protected override TrieNode CreateChild(string name, Caps caps)
            {
                return new CaseInsensitiveTrieNode(name, caps);
            }
        }

        private class CaseSensitiveTrieNode : TrieNode
        {
            public CaseSensitiveTrieNode(string name, Caps caps) : base(name, caps, false)
            {
            }

            protected override TrieNode CreateChild(string name, Caps caps)
            {
                return new CaseSensitiveTrieNode(name, caps);
            }
        }

        /// <summary>
        /// Pairs the deepest node reached with whether every path segment was matched.
        /// </summary>
        private readonly struct MatchResult
        {
            private readonly TrieNode longestMatch;
            private readonly bool exactMatch;

            public MatchResult(TrieNode longestMatch, bool exactMatch)
            {
                this.longestMatch = longestMatch;
                this.exactMatch = exactMatch;
            }

            internal TrieNode LongestMatch => longestMatch;
            internal bool ExactMatch => exactMatch;
        }
    }
}
