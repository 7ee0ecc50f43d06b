/*
 * Pairs a queued command with the UTC time from which it counts as due; both values are fixed at
 * construction.
 */
using System;

namespace SolsaTec.WebEdit
{
    public class WebEditTimedCommand<T>
    {
        private readonly T _command;
        private readonly DateTime _expireTime;

        public WebEditTimedCommand(T command, DateTime expireTime)
        {
            _command = command;
            _expireTime = expireTime;
        }

        public T Command => _command;

        public DateTime ExpireTime => _expireTime;
    }
}
