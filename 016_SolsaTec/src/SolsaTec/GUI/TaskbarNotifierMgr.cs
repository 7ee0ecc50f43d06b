/*
 * Shows one taskbar popup at a time and holds later requests in a first-in, first-out queue until
 * the visible popup closes. ShowNotify is the entry point: it shows a message at once when no
 * popup is up, and otherwise enqueues it. DisplayNotifyWindow maps each message kind to a notifier
 * window, shows it inside the stored work area and records it as currentNotifier. The FormClosed
 * handler it attaches dequeues and shows the next message. Auto-start and .NET upgrade prompts
 * open their own windows and never become currentNotifier.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using SolsaTec.GUI.UI;
using SyvoNor.Utils;

namespace SolsaTec.GUI
{
    public class TaskbarNotifierMgr
    {
        /// <summary>
        /// Pairs a message kind with an optional payload. The payload is read only for
        /// PROACCOUNT_NEARLY_EXPIRED, where it is passed to the notifier, and UPGRADE_NETFX, where
        /// it is cast to a string path.
        /// </summary>
        public class NotifyMsg
        {
            public enum MsgKind
            {
                RATE_NEARLY_EXHAUSTED,
                RATE_EXHAUSTED,
                PROACCOUNT_NEARLY_EXPIRED,
                PROACCOUNT_EXPIRED,
                UPGRADE_SUCCESS,
                PROMPT_BIND_WECHAT,
                PROMPT_AUTO_START,
                UPGRADE_NETFX,
            }

            private readonly MsgKind kind;
            private readonly object msgEntity;

            /// <summary>
            /// For kinds that ignore the payload; MsgEntity is null.
            /// </summary>
            public NotifyMsg(NotifyMsg.MsgKind kind)
                : this(kind, null)
            {
            }

            public NotifyMsg(NotifyMsg.MsgKind kind, object msgEntity)
            {
                this.kind = kind;
                this.msgEntity = msgEntity;
            }

            internal NotifyMsg.MsgKind Kind
            {
                get { return this.kind; }
            }

            public object MsgEntity
            {
                get { return this.msgEntity; }
            }
        }

        /// <summary>
        /// Messages waiting for the visible popup to close, shown in arrival order.
        /// </summary>
        private Queue<NotifyMsg> queue;
        /// <summary>
        /// Screen area the notifiers position themselves in; it is passed to each ShowNotifier
        /// call.
        /// </summary>
        private readonly Rectangle rcWorkArea;
        /// <summary>
        /// Non-null while a popup that holds the queue is open; its value decides between showing
        /// and enqueueing.
        /// </summary>
        private UI.TaskbarNotifier currentNotifier = null;

        public TaskbarNotifierMgr(System.Drawing.Rectangle workAreaRectangle)
        {
            this.queue = new Queue<NotifyMsg>();
            this.rcWorkArea = workAreaRectangle;
        }

        public void ShowNotify(NotifyMsg notifyMsg)
        {
            Rectangle rcWorkArea = Preconditions.CheckNotNull(this.rcWorkArea, "TaskbarNotifier 未初始化");
            //当currentNotifier为空时，弹出窗口，并且不放入队列中
            //当currentNotifier不为空时，放入队列
            if (this.currentNotifier == null)
            {
                this.DisplayNotifyWindow(notifyMsg);
                return;
            }

            // Example: three calls in a row show the first message and queue the other two, which
            // appear one by one as each window closes.
            this.queue.Enqueue(notifyMsg);
        }

        /// <summary>
        /// Builds the window for msg.Kind; the five rate and account kinds share
        /// UpgradeRechargeNotifier with a different Content value. An unknown kind throws
        /// FatalException before any state changes.
        /// </summary>
        private void DisplayNotifyWindow(NotifyMsg msg)
        {
            UI.TaskbarNotifier notifier;

            switch (msg.Kind)
            {
                case NotifyMsg.MsgKind.RATE_NEARLY_EXHAUSTED:
                    notifier = new UpgradeRechargeNotifier(UpgradeRechargeNotifier.Content.RateNearlyExhaust);
                    break;

                case NotifyMsg.MsgKind.RATE_EXHAUSTED:
                    notifier = new UpgradeRechargeNotifier(UpgradeRechargeNotifier.Content.RateExhausted);
                    break;

                case NotifyMsg.MsgKind.PROACCOUNT_NEARLY_EXPIRED:
                    notifier = new UpgradeRechargeNotifier(UpgradeRechargeNotifier.Content.ProAccountNearlyExpired, msg.MsgEntity);
                    break;

                case NotifyMsg.MsgKind.PROACCOUNT_EXPIRED:
                    notifier = new UpgradeRechargeNotifier(UpgradeRechargeNotifier.Content.ProAccountExpired);
                    break;

                case NotifyMsg.MsgKind.UPGRADE_SUCCESS:
                    notifier = new UpgradeRechargeNotifier(UpgradeRechargeNotifier.Content.UpgradeSuccess);
                    break;

                case NotifyMsg.MsgKind.PROMPT_BIND_WECHAT:
                    notifier = new WeChatBindNotifier();
                    break;

                // Shown without the work area, and returns before currentNotifier is set, so it
                // does not hold the queue.
                case NotifyMsg.MsgKind.PROMPT_AUTO_START:
                    new AutoStartPromptNotifier().ShowNotifier();
                    return;

                case NotifyMsg.MsgKind.UPGRADE_NETFX:
                    // MsgEntity is the path of the downloaded .NET Framework installer. Shown like
                    // the auto-start prompt: it does not hold the queue.
                    new UpgradeDotNetDialog(SolsaTec.Helpers.DotNetUpgradeTarget.NET462, (string)msg.MsgEntity).Show();
                    return;

                default:
                    throw new Renlenia.Common.Exceptions.FatalException("非法的消息类型: " + msg.Kind);
            }

            notifier.ShowNotifier(rcWorkArea);
            currentNotifier = notifier;
            // Closing a window hands the slot straight to the next queued message. currentNotifier
            // is cleared on every close and set again by the next window shown, if any.
            currentNotifier.FormClosed += delegate(object sender, FormClosedEventArgs e)
            {
                if (this.queue.Count > 0)
                {
                    NotifyMsg nextMsg = this.queue.Dequeue();
                    // Cleared before the recursive call so the next window can take the slot; if
                    // nextMsg is an auto-start or .NET prompt, the slot stays empty afterwards.
                    currentNotifier = null;
                    this.DisplayNotifyWindow(nextMsg);
                }
                else
                {
                    currentNotifier = null;
                }
            };
        }
    }
}
