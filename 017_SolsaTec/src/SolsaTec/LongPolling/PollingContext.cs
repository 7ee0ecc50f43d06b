/*
 * Holds one channel's polling tokens and its state, with every read and write taken under a
 * private lock so the polling thread, timer and handlers can share it. New contexts start with an
 * empty etag, zero counters and events disabled. The state has no setter; it changes only through
 * the four state methods.
 */
using System;

namespace SolsaTec.LongPolling
{
    public class PollingContext
    {
        private string _NotifyEtag = "";
        private Int64 _PeerTs = 0;
        private Int64 _LatestEventId = 0;
        private readonly object LockObject = new object();
        private PollingState _State = PollingState.DISABLE_EVENT_POLLING;

        public PollingContext()
        {
        }

        /// <summary>
        /// a token that reflects notification changes
        /// </summary>
        public string NotifyEtag { get { lock (LockObject) { return _NotifyEtag; } } set { lock (LockObject) { _NotifyEtag = value; } } }

        /// <summary>
        /// a token that reflects peers changes
        /// </summary>
        public Int64 PeerTs
        {
            get
            {
                lock (this.LockObject)
                {
                    return _PeerTs;
                }
            }
            set
            {
                lock (this.LockObject)
                {
                    _PeerTs = value;
                }
            }
        }
        /// <summary>
        /// a token that reflects event changes
        /// </summary>
        public Int64 LatestEventId { get { lock (LockObject) { return _LatestEventId; } } set { lock (LockObject) { _LatestEventId = value; } } }

        /// <summary>
        /// Read-only; only EnableEventPolling, RestartEventPolling, DisableAllPolling and
        /// EnableAllPolling change it.
        /// </summary>
        public PollingState State
        {
            get
            {
                lock (this.LockObject)
                {
                    return _State;
                }
            }
        }
        /// <summary>
        /// Sets the event id and the restart state under one lock, so no reader sees the new id
        /// with the old state.
        /// </summary>
        public void EnableEventPolling(Int64 latestEventId)
        {
            lock (this.LockObject)
            {
                _LatestEventId = latestEventId;
                _State = PollingState.RESART_EVENT_POLLING;
            }
        }

        public void RestartEventPolling()
        {
            lock (this.LockObject)
            {
                _State = PollingState.RESART_EVENT_POLLING;
            }
        }

        public void DisableAllPolling()
        {
            lock (this.LockObject)
            {
                this._State = PollingState.DISABLE_ALL;
            }
        }
        public void EnableAllPolling()
        {
            lock (this.LockObject)
            {
                this._State = PollingState.ENABLE_ALL;
            }
        }
        /// <summary>
        /// Built under the lock, so all four values come from one consistent moment.
        /// </summary>
        public override string ToString()
        {
            lock (this.LockObject)
            {
                return
                    "PollingContext{" +
                        "latestEventId=" + this._LatestEventId.ToString() +
                        ", notifyEtag='" + this._NotifyEtag + '\'' +
                        ", lanPeerTs=" + this._PeerTs.ToString() +
                        ", state=" + (this._State).ToString() +
                    '}';
            }
        }
    }
}
