/*
 * Pairs a value with an expiry time; neither can change after it is built.
 */
using System;

namespace SolsaTec.WebEdit {
    public class WebEditTimedCommand<T> {
        private readonly T mCommand;
        private readonly DateTime mExpireTime;

        public WebEditTimedCommand(T command, DateTime expireTime) {
            mCommand = command;
            mExpireTime = expireTime;
        }

        public T Command {
            get { return mCommand; }
        }

        public DateTime ExpireTime {
            get { return mExpireTime; }
        }
    }
}
