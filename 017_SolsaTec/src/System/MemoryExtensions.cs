using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;

namespace System
{
    /// <summary>
    /// Extension methods for <see cref="Span{T}"/>, <see cref="ReadOnlySpan{T}"/> and <see cref="Memory{T}"/>.
    /// </summary>
    public static class MemoryExtensions
    {
        /// <summary>
        /// Creates new <see cref="SpanSplitEnumerator{T}"/> for the given span, separated by a space character.
        /// </summary>
        /// <param name="span">The source span to split.</param>
        /// <param name="options">Controls split behavior regarding empty entries.</param>
        public static SpanSplitEnumerator<char> Split(this ReadOnlySpan<char> span, StringSplitOptions options = StringSplitOptions.None)
        {
            return new SpanSplitEnumerator<char>(span, ' ', options);
        }

        /// <summary>
        /// Creates new <see cref="SpanSplitEnumerator{T}"/> for the given span, separated by the specified character.
        /// </summary>
        /// <param name="span">The source span to split.</param>
        /// <param name="separator">A character that delimits the region in this instance.</param>
        /// <param name="options">Controls split behavior regarding empty entries.</param>
        public static SpanSplitEnumerator<char> Split(this ReadOnlySpan<char> span, char separator, StringSplitOptions options = StringSplitOptions.None)
        {
            return new SpanSplitEnumerator<char>(span, separator, options);
        }
    }
}
