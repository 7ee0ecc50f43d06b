/*
 * Splits a span of items into the parts between separators, where the separator is either a single
 * item or a sequence of items. The parts are exposed through a foreach-compatible MoveNext. Each
 * constructor records which form is used, and MoveNext picks a step method from the split options.
 */
using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;

namespace System
{
    /// <summary>
    /// Enumeration for span split.
    /// To create a new one, use the <see cref="MemoryExtensions"/> Split extension methods.
    /// </summary>
    public ref partial struct SpanSplitEnumerator<T> where T : IEquatable<T>
    {
        private readonly ReadOnlySpan<T> _buffer;
        private readonly ReadOnlySpan<T> _separators;
        private readonly T _separator;
        private readonly int _separatorLength;
        private readonly bool _splitOnSingleToken;
        /// <summary>
        /// Both constructors set this to true, while a default instance of the struct has it false.
        /// </summary>
        private readonly bool _isInitialized;
        private int _startCurrent;
        private int _endCurrent;
        private int _startNext;
        private StringSplitOptions _options;

        internal SpanSplitEnumerator(ReadOnlySpan<T> span, ReadOnlySpan<T> separators, StringSplitOptions options)
        {
            _isInitialized = true;
            _buffer = span;
            _separators = separators;
            _separator = default(T);
            _splitOnSingleToken = false;
            // A separator sequence "ab" gives a length of 2, and an empty sequence still gives 1.
            _separatorLength = _separators.Length != 0 ? _separators.Length : 1;
            _startCurrent = 0;
            _endCurrent = 0;
            _startNext = 0;
            _options = options;
        }

        internal SpanSplitEnumerator(ReadOnlySpan<T> span, T separator, StringSplitOptions options)
        {
            _isInitialized = true;
            _buffer = span;
            _separator = separator;
            // The sequence form is left empty here, and _splitOnSingleToken marks the single-item
            // form instead.
            _separators = default(ReadOnlySpan<T>);
            _splitOnSingleToken = true;
            _separatorLength = 1;
            _startCurrent = 0;
            _endCurrent = 0;
            _startNext = 0;
            _options = options;
        }

        /// <summary>
        /// Returns this enumerator.
        /// </summary>
        public SpanSplitEnumerator<T> GetEnumerator() => this;

        /// <summary>
        /// Move next for <see cref="SpanSplitEnumerator{T}"/>.
        /// </summary>
        public bool MoveNext()
        {
            // Only the values None and RemoveEmptyEntries are handled. Any other value, including
            // a combination with another flag, throws InvalidOperationException.
            switch (_options)
            {
                case StringSplitOptions.None:
                    return MoveNextIncludingEmpty();
                case StringSplitOptions.RemoveEmptyEntries:
                    return MoveNextRemovingEmpty();
            }
            throw new InvalidOperationException($"Types with embedded references are not supported in this version of your compiler." + _options.ToString());
        }
    }
}
