using App.Resources;

namespace SolsaTec.LongPolling
{
    /// <summary>
    /// 轮询的上下文.
    /// </summary>
    public class PollingContext
    {
        private long peerTs;

        private long latencyEventId;

        private readonly object syncRoot = new object();

        /// <summary>
        /// A new context starts with event polling disabled until one of the Enable or Restart
        /// methods is called.
        /// </summary>
        private PollingState state = PollingState.DISABLE_EVENT_POLLING;

        /// <summary>
        /// NotifyEtag starts non-null, so ToString and readers never see null before the first set.
        /// </summary>
        private string notifyEtag = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="PollingContext"/> class.
        /// </summary>
        public PollingContext()
        {
        }

        /// <summary>
        /// 获取或设置通知的 Etag.
        /// </summary>
        public string NotifyEtag
        {
            get
            {
                // Each field has its own getter and setter under one lock; reading several
                // properties in a row is not atomic as a whole.
                lock (this.syncRoot)
                {
                    return this.notifyEtag;
                }
            }

            set
            {
                lock (this.syncRoot)
                {
                    this.notifyEtag = value;
                }
            }
        }

        /// <summary>
        /// 获取或设置上一次接受长轮询回复时对端的 UNIX 时间戳 (ms).
        /// </summary>
        public long PeerTs
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.peerTs;
                }
            }

            set
            {
                lock (this.syncRoot)
                {
                    this.peerTs = value;
                }
            }
        }

        /// <summary>
        /// 获取或设置最近一次轮询的事件 ID.
        /// </summary>
        public long LatestEventId
        {
            get
            {
                lock (this.syncRoot)
                {
                    // The property is named LatestEventId but reads the field latencyEventId; both
                    // names refer to the same value.
                    return this.latencyEventId;
                }
            }

            set
            {
                lock (this.syncRoot)
                {
                    this.latencyEventId = value;
                }
            }
        }


        /// <summary>
        /// 获取当前轮询状态.
        /// </summary>
        public PollingState State
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.state;
                }
            }
        }

        /// <summary>
        /// <para>在开启事件轮询.</para>
        /// <para>若当前已开启事件轮询, 则中断之, 并使用给定的事件 ID 开启新一轮.</para>
        /// <para>若当前已开启通知轮询, 则对通知轮询无效.</para>
        /// </summary>
        /// <param name="latestEventId"> 要开始的事件轮询的最近一次事件 ID. </param>
        public void EnableEventPolling(long latestEventId)
        {
            lock (this.syncRoot)
            {
                // The event ID and the new state are set under one lock, so readers never see the
                // new ID with the old state.
                this.latencyEventId = latestEventId;
                // Both Enable and Restart set the restart state, so the poller treats a first
                // start and a restart the same way.
                this.state = PollingState.RESART_EVENT_POLLING;
            }
        }

        /// <summary>
        /// <para>开启或重启事件轮询.</para>
        /// <para>若当前已开启事件轮询, 则中断之, 并重启一轮.</para>
        /// <para>若当前已开启通知轮询, 则对通知轮询无效.</para>
        /// </summary>
        public void RestartEventPolling()
        {
            lock (this.syncRoot)
            {
                // Unlike EnableEventPolling, this keeps the current event ID, so polling resumes
                // from the last known event.
                this.state = PollingState.RESART_EVENT_POLLING;
            }
        }

        /// <summary>
        /// 禁用全部轮询.
        /// </summary>
        public void DisableAllPolling()
        {
            lock (this.syncRoot)
            {
                // Any state set earlier is replaced, including a pending restart.
                this.state = PollingState.DISABLE_ALL;
            }
        }

        /// <summary>
        /// 启用全部轮询.
        /// </summary>
        public void EnableAllPolling()
        {
            lock (this.syncRoot)
            {
                this.state = PollingState.ENABLE_ALL;
            }
        }

        /// <summary>
        /// Returns a String that represents the current LongPollingContext.
        /// </summary>
        /// <returns> A String that represents the current LongPollingContext. </returns>
        public override string ToString()
        {
            lock (this.syncRoot)
            {
                // The whole string is built under the lock, so all four values come from one
                // consistent moment.
                return StringTable.DecodeString(46527) + this.latencyEventId
                        + StringTable.DecodeString(46596) + this.notifyEtag
                        + StringTable.DecodeString(46623) + this.peerTs
                        + StringTable.DecodeString(46642) + this.state
                        + StringTable.DecodeString(8703);
            }
        }
    }
}
