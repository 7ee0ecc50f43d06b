using System;

namespace SolsaTec.Commands
{
    /// <summary>
    /// 一个限时command的包装类
    /// </summary>
    public class TimedCommand<T> where T : ICommand
    {
        private readonly T command;
        private readonly DateTime expireTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimedCommand{T}"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="expireTime">The expire time.</param>
        public TimedCommand(T command, DateTime expireTime)
        {
            this.command = command;
            this.expireTime = expireTime;
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public T Command
        {
            get { return command; }
        }

        /// <summary>
        /// Gets the expire time.
        /// </summary>
        /// <value>The expire time.</value>
        public DateTime ExpireTime
        {
            get { return expireTime; }
        }
    }
}
