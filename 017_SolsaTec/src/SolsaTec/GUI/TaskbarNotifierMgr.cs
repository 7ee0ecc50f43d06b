/*
 * Turns a NotifyMsg into the matching taskbar notifier call. Callers build a NotifyMsg with a kind
 * and, for some kinds, a payload, then pass it to ShowNotify. ShowNotify2 picks a notifier method
 * by kind and converts the payload as that method needs.
 */
using System;
using Renlenia.Common.Exceptions;

namespace SolsaTec.GUI {
    public class TaskbarNotifierMgr {
        
        public TaskbarNotifierMgr() {
        }

        public void ShowNotify(NotifyMsg notifyMsg) {
            ShowNotify2(notifyMsg);
        }

        private void ShowNotify2(NotifyMsg notifyMsg) {
            var icontroller = RenleniaInteractor.Ui.TaskbarIconController;
            // Every named MsgKind has a case, so default is reached only by a value cast from an
            // integer outside the enum.
            switch (notifyMsg.Kind) {
                
                // Both rate kinds share one notifier, with the flag false when nearly exhausted
                // and true when exhausted.
                case NotifyMsg.MsgKind.RATE_NEARLY_EXHAUSTED:
                    icontroller.ShowQuotaExhaustedNotifier(false);
                    break;
                case NotifyMsg.MsgKind.RATE_EXHAUSTED:
                    icontroller.ShowQuotaExhaustedNotifier(true);
                    break;
                case NotifyMsg.MsgKind.PROACCOUNT_NEARLY_EXPIRED:
                    // MsgEntity must hold a boxed int here, and unboxing a null or another type
                    // throws. An entity of 5 passes 5, and the expired case below passes 0 to the
                    // same notifier.
                    icontroller.ShowRechargeNotifier((int) notifyMsg.MsgEntity);
                    break;
                case NotifyMsg.MsgKind.PROACCOUNT_EXPIRED:
                    icontroller.ShowRechargeNotifier(0);
                    break;
                case NotifyMsg.MsgKind.UPGRADE_SUCCESS:
                    icontroller.ShowUpgradeCompletedNotifier();
                    break;
                case NotifyMsg.MsgKind.PROMPT_BIND_WECHAT:
                    icontroller.ShowWeChatBindingNotifier();
                    break;
                case NotifyMsg.MsgKind.PROMPT_AUTO_START:
                    RenleniaInteractor.Ui.TaskbarIconController.ShowAutoStartNotifier();
                    break;
                case NotifyMsg.MsgKind.UPGRADE_NETFX:
                    // MsgEntity must be a string or null, because any other type throws
                    // InvalidCastException.
                    RenleniaInteractor.Ui.TaskbarIconController.ShowUpgradeNetFxNotifier((String)notifyMsg.MsgEntity);
                    break;
                case NotifyMsg.MsgKind.PROMPT_FIRST_UPLOAD:
                    icontroller.ShowFirstUploadNotifier();
                    break;
                default:
                    throw new FatalException("unhandled notify message: " + notifyMsg.Kind);
            }
        }

        public class NotifyMsg {
            readonly MsgKind kind;
            /// <summary>
            /// An untyped payload that only the kinds needing it read. It is null when the
            /// one-argument constructor is used.
            /// </summary>
            private readonly object msgEntity;

            public NotifyMsg(MsgKind kind) : this(kind, null) {
            }

            public NotifyMsg(MsgKind kind, object msgEntity) {
                this.kind = kind;
                this.msgEntity = msgEntity;
            }

            internal MsgKind Kind {
                get {
                    return kind;
                }
            }

            public object MsgEntity {
                get {
                    return msgEntity;
                }
            }

            public enum MsgKind {
                RATE_NEARLY_EXHAUSTED,
                RATE_EXHAUSTED,
                PROACCOUNT_NEARLY_EXPIRED,
                PROACCOUNT_EXPIRED,
                UPGRADE_SUCCESS,
                PROMPT_BIND_WECHAT,
                PROMPT_AUTO_START,
                UPGRADE_NETFX,
                PROMPT_FIRST_UPLOAD,
            }
        }
    }
}
