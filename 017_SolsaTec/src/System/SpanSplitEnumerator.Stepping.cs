namespace System
{
    /// <summary>
    /// The stepping of the enumerator: Current is the element between the separators last found.
    /// </summary>
    public ref partial struct SpanSplitEnumerator<T> where T : IEquatable<T>
    {
        public ReadOnlySpan<T> Current => _buffer.Slice(_startCurrent, _endCurrent - _startCurrent);

        /// <summary>
        /// Steps to the next element, an empty one between two adjacent separators included.
        /// </summary>
        private bool MoveNextIncludingEmpty()
        {
            if (!_isInitialized || _startNext > _buffer.Length)
            {
                return false;
            }
            _startCurrent = _startNext;
            int separatorIndex = FindSeparator(_startCurrent);
            _endCurrent = separatorIndex < 0 ? _buffer.Length : separatorIndex;
            _startNext = _endCurrent + _separatorLength;
            return true;
        }

        private bool MoveNextRemovingEmpty()
        {
            while (MoveNextIncludingEmpty())
            {
                if (_endCurrent > _startCurrent)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Index of the first separator at or after start, or -1.
        /// </summary>
        private int FindSeparator(int start)
        {
            for (int i = start; i < _buffer.Length; i++)
            {
                if (_splitOnSingleToken)
                {
                    if (_buffer[i].Equals(_separator))
                    {
                        return i;
                    }
                    continue;
                }
                if (_separators.Length == 0 || i + _separators.Length > _buffer.Length)
                {
                    return -1;
                }
                bool match = true;
                for (int j = 0; j < _separators.Length && match; j++)
                {
                    match = _buffer[i + j].Equals(_separators[j]);
                }
                if (match)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
