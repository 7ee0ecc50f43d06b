/*
 * Builds a prefix-compressed trie whose nodes hold string keys and class-typed values, starting
 * from a root with an empty key and a null value. Node rewrites take a KeySplit, which holds two
 * keys' shared head and both remainders and classifies them by which remainder is empty. Seal sets
 * the sealed flag and then walks every node to trim its child list's spare capacity.
 */
using System;
using System.Collections.Generic;

namespace SolsaTec.Common
{
	public class PatriciaTrie<T> where T : class
	{
		public PatriciaTrie(bool skipCase)
		{
			this.root = new PatriciaTrie<T>.TrieNode(ReadOnlySpan<char>.Empty, default(T));
			this.skipCase = skipCase;
		}

		private static void SortNode(PatriciaTrie<T>.TrieNode node)
		{
			node.TrimChildren();
			foreach (PatriciaTrie<T>.TrieNode node2 in node.Children)
			{
				PatriciaTrie<T>.SortNode(node2);
			}
		}

		public void Seal()
		{
			this.isSealed = true;
			PatriciaTrie<T>.SortNode(this.root);
		}

		private readonly PatriciaTrie<T>.TrieNode root;

		private readonly bool skipCase;

		private bool isSealed;

		/// <summary>
		/// Throws on a node with an empty key, so any child in a searched list needs at least one
		/// char.
		/// </summary>
		private static readonly Func<PatriciaTrie<T>.TrieNode, char> SelectKeyFirstChar = (PatriciaTrie<T>.TrieNode n) => n.Key[0];

		/// <summary>
		/// Orders by UTF-16 code value, so 'Z' (90) sorts before 'a' (97).
		/// </summary>
		private static readonly IComparer<char> KeyCharComparer = new PatriciaTrie<T>.CharComparer();

		private class TrieNode
		{
			internal TrieNode(ReadOnlySpan<char> key, T value)
			{
				this.Key = key.ToString();
				this.Value = value;
				this.Children = new List<PatriciaTrie<T>.TrieNode>();
			}

			public string Key { get; private set; }

			public T Value { get; private set; }

			public List<PatriciaTrie<T>.TrieNode> Children { get; }

			/// <summary>
			/// For this key "cart" and a new key "car", the head is "car" and ThisRest is "t": this
			/// node becomes "car" with the new value and one child "t" that keeps the old value and
			/// children.
			/// </summary>
			private void Split(PatriciaTrie<T>.KeySplit results, T value)
			{
				PatriciaTrie<T>.TrieNode item = new PatriciaTrie<T>.TrieNode(results.ThisRest, this.Value);
				item.Children.AddRange(this.Children);
				this.Key = results.CommonHead.ToString();
				this.Value = value;
				this.Children.Clear();
				this.Children.Add(item);
			}

			/// <summary>
			/// For this key "cart" and a new key "care", this node becomes a valueless "car"
			/// holding the old tail "t" and the new tail "e", which is placed before "t".
			/// </summary>
			private void Diverges(PatriciaTrie<T>.KeySplit results, T value)
			{
				PatriciaTrie<T>.TrieNode oldTail = new PatriciaTrie<T>.TrieNode(results.ThisRest, this.Value);
				oldTail.Children.AddRange(this.Children);
				PatriciaTrie<T>.TrieNode newTail = new PatriciaTrie<T>.TrieNode(results.OtherRest, value);
				this.Key = results.CommonHead.ToString();
				this.Value = default(T);
				this.Children.Clear();
				this.Children.Add(oldTail);
				// The list holds one child whose first char differs from OtherRest[0], so the
				// search misses and returns the bitwise complement of the insertion point;
				// -(searchResult + 1) turns it back into an index that keeps the order.
				int searchResult = this.Children.BinarySearch(PatriciaTrie<T>.SelectKeyFirstChar, results.OtherRest[0], PatriciaTrie<T>.KeyCharComparer);
				this.Children.Insert(-1 * (searchResult + 1), newTail);
			}

			internal void TrimChildren()
			{
				this.Children.TrimExcess();
			}

			public override string ToString()
			{
				return string.Format("{0} ({1})", this.Key, this.Children.Count);
			}
		}

		private class CharComparer : IComparer<char>
		{
			public int Compare(char x, char y)
			{
				return x.CompareTo(y);
			}
		}

		private ref struct KeySplit
		{
			public KeySplit(ReadOnlySpan<char> commonHead, ReadOnlySpan<char> thisRest, ReadOnlySpan<char> otherRest)
			{
				this.CommonHead = commonHead;
				this.ThisRest = thisRest;
				this.OtherRest = otherRest;
			}

			public ReadOnlySpan<char> CommonHead { get; }

			public ReadOnlySpan<char> ThisRest { get; }

			public ReadOnlySpan<char> OtherRest { get; }

			/// <summary>
			/// Only which remainders are empty matters: both empty means equal keys, and an empty
			/// ThisRest alone means the other key runs past this one.
			/// </summary>
			public PatriciaTrie<T>.KeyRelation Relation
			{
				get
				{
					if (this.ThisRest.Length == 0)
					{
						if (this.OtherRest.Length == 0)
						{
							return PatriciaTrie<T>.KeyRelation.Identical;
						}
						return PatriciaTrie<T>.KeyRelation.OtherExtends;
					}
					else
					{
						if (this.OtherRest.Length == 0)
						{
							return PatriciaTrie<T>.KeyRelation.ThisExtends;
						}
						return PatriciaTrie<T>.KeyRelation.Diverges;
					}
				}
			}
		}

		private enum KeyRelation
		{
			Identical,
			ThisExtends,
			OtherExtends,
			Diverges
		}
	}
}
