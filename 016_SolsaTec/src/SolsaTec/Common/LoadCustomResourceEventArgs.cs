/*
 * Event payload that reports whether loading a custom resource succeeded. The private constructor
 * means callers must use FromSuccess or FromFailed. IsSuccess can only be set from inside the
 * class.
 */
using System;

namespace SolsaTec.Common
{
    public class LoadCustomResourceEventArgs : EventArgs
    {
        private LoadCustomResourceEventArgs(bool is_success) {
            this.IsSuccess = is_success;
        }

        public bool IsSuccess {
            get;
            private set;
        }

        public static LoadCustomResourceEventArgs FromFailed() 
        {
            LoadCustomResourceEventArgs args = new LoadCustomResourceEventArgs(false);
            return args;
        }

        public static LoadCustomResourceEventArgs FromSuccess()
        {
            LoadCustomResourceEventArgs args = new LoadCustomResourceEventArgs(true);
            return args;
        }
    }
}
