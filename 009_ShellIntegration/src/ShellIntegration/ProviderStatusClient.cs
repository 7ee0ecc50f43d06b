/*
 * Talks to the desktop sync client over a named pipe for the shell's status UI. Query methods send
 * a frame tagged with MagicNumber and a request code, then translate the reply frame's Code into a
 * StorageProviderState, a raw status number or a StorageProviderMoreInfoUI. The UI that
 * GetMoreInfoUI builds carries one of the parameterless Send*Request methods as its command
 * action. Those methods send one-way frames that hold only a SHOW_* code. Query failures are
 * logged and become null or 0 instead of propagating.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using Renlenia.COMLocalServer.ShellServices.ProviderStatusUI;
using Renlenia.COMLocalServer.ShellServices.ShellService;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Windows.Storage.Provider;

namespace ShellIntegration
{
    /// <summary>
    /// Asks the sync client over a named pipe for the provider state and the status UI,
    /// and forwards the status UI commands to it.
    /// </summary>
    internal sealed class ProviderStatusClient : AbstractNamedPipeClient
    {
        /// <summary>
        /// File name joined to DirectoryUtils.RENLENIA_INSTALL_DIR when the client process is
        /// started.
        /// </summary>
        private const string ClientExecutableName = "SolsaTec.exe";

        private const byte MagicNumber = 0xEE;

        /// <summary>
        /// Request codes placed in the frame's code field; the 0xA1–0xA5 and 0xB1–0xB6 groups below
        /// are reply codes, and CODE_ERROR marks a failed reply.
        /// </summary>
        private const byte GET_PROVIDER_STATUS = 0x01;
        private const byte START_GET_PROVIDER_STATUS = 0x02;
        private const byte SHOW_RECENT_EDITED_FILES = 0x03;
        private const byte SHOW_STATUS_UI_RENEW_OR_UPGRADE = 0x04;
        private const byte SHOW_STATUS_UI_WORKSPACE = 0x06;
        private const byte SHOW_RECOMMEND_PROMOTION = 0x07;
        private const byte SHOW_STATUS_UI_ACCOUNT = 0x0A;
        private const byte SHOW_NORLERIO_PROMOTION = 0x0B;
        private const byte SHOW_STATUS_UI_GET_PROVIDER_UI = 0x0C;

        /// <summary>
        /// Reply codes for GET_PROVIDER_STATUS, each mapped one-to-one onto a StorageProviderState
        /// in GetStorageProviderState.
        /// </summary>
        private const byte PROVIDER_STATUS_UI_INSYNC = 0xA1;
        private const byte PROVIDER_STATUS_UI_SYNCING = 0xA2;
        private const byte PROVIDER_STATUS_UI_PAUSED = 0xA3;
        private const byte PROVIDER_STATUS_UI_ERROR = 0xA4;
        private const byte PROVIDER_STATUS_UI_OFFLINE = 0xA5;

        /// <summary>
        /// Reply codes for SHOW_STATUS_UI_GET_PROVIDER_UI; each selects the message, the button
        /// label and the follow-up request that GetMoreInfoUI uses.
        /// </summary>
        private const byte MORE_INFO_RECOMMEND = 0xB1;
        private const byte MORE_INFO_NORLERIO = 0xB2;
        private const byte MORE_INFO_RECENT = 0xB3;
        private const byte MORE_INFO_ACCOUNT = 0xB4;
        private const byte MORE_INFO_WORKSPACE = 0xB5;
        private const byte MORE_INFO_RENEW_OR_UPGRADE = 0xB6;

        private const byte CODE_ERROR = 0xE2;

        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProviderStatusClient));

        /// <summary>Returns the single instance of this class.</summary>
        public static ProviderStatusClient Instance => s_instance.Value;

        private ProviderStatusClient() : base(StringConstants.ShellServiceName)
        {
            
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the factory once, even when several
        /// threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<ProviderStatusClient> s_instance =
            new Lazy<ProviderStatusClient>(() => new ProviderStatusClient());

        /// <summary>
        /// 获取当前的同步状态
        /// </summary>
        public StorageProviderState? GetStorageProviderState(string renleniaPath)
        {
            try
            {
                // The body is the path as UTF-8 bytes. For example, reply code 0xA3 yields Paused.
                // Any code outside 0xA1–0xA5, or any exception, yields null, so null means the
                // state is unknown.
                NamedPipeFrame Request =
                    NamedPipeFrame.NewFrameWithBody(
                        MagicNumber,
                        GET_PROVIDER_STATUS,
                        StringUtils.StringToUTF8Bytes(renleniaPath));
                var provider = SendRequest(Request, true);
                switch (provider.Code)
                {
                    case PROVIDER_STATUS_UI_INSYNC:
                        return StorageProviderState.InSync;
                    case PROVIDER_STATUS_UI_SYNCING:
                        return StorageProviderState.Syncing;
                    case PROVIDER_STATUS_UI_PAUSED:
                        return StorageProviderState.Paused;
                    case PROVIDER_STATUS_UI_ERROR:
                        return StorageProviderState.Error;
                    case PROVIDER_STATUS_UI_OFFLINE:
                        return StorageProviderState.Offline;
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("get GetProviderState error", ex);
            }
            return null;
        }


        public int GetStatusCode()
        {
            try
            {
                NamedPipeFrame queryChange =
                    NamedPipeFrame.NewEmptyFrame(
                        MagicNumber,
                        START_GET_PROVIDER_STATUS);
                // A CODE_ERROR reply and an exception both give 0. Any other reply code is
                // returned as its byte value; for example, 0xA2 becomes 162.
                var changes = TrySendRequest(queryChange, true);
                if (changes.Code == CODE_ERROR)
                {
                    return 0;
                }
                return changes.Code;
            }
            catch (Exception ex)
            {
                LOG.Warn("StartGetProviderStatus error", ex);
            }
            return 0;
        }

        public StorageProviderMoreInfoUI GetMoreInfoUI()
        {
            try
            {
                // On the legacy shell the account entry is returned at once, with no pipe round
                // trip.
                if (FeatureFlags.IsLegacyShell)
                {
                    return new StorageProviderMoreInfoUI()
                    {
                        Message = ShellResources.StatusUI_MoreInfo_Account_Message,
                        Command = new StatusUICommand(ShellResources.StatusUI_MoreInfo_Account,
                            null,
                            StorageProviderUICommandState.Enabled,"")
                        {
                            CommandAction = SendAccountRequest
                        }
                    };
                }
                //发送请求
                NamedPipeFrame queryUIFrame =
                    NamedPipeFrame.NewEmptyFrame(MagicNumber, SHOW_STATUS_UI_GET_PROVIDER_UI);
                // A CODE_ERROR reply means no more-info UI object is built.
                var descriptor = TrySendRequest(queryUIFrame, true);
                if (descriptor.Code == CODE_ERROR)
                {
                    return null;
                }

                //为所有情况提供基本的数据结构并指派定义好的命令
                string message = string.Empty;
                string commandMessage = string.Empty;
                Action command;
                // Each known reply code picks localized text from ShellResources and the matching
                // Send*Request. For example, MORE_INFO_RECENT (0xB3) binds SendRecentRequest,
                // which sends SHOW_RECENT_EDITED_FILES (0x03). An unknown code returns null, and
                // that return also keeps command definitely assigned below.
                switch (descriptor.Code)
                {
                    case MORE_INFO_RECOMMEND:
                        message = ShellResources.StatusUI_MoreInfo_Recommend_Message;
                        commandMessage = ShellResources.StatusUI_MoreInfo_Recommend;
                        command = SendRecommendRequest;
                        break;
                    case MORE_INFO_NORLERIO:
                        message = ShellResources.StatusUI_MoreInfo_NorleRio_Message;
                        commandMessage = ShellResources.StatusUI_MoreInfo_NorleRio;
                        command = SendNorleRioRequest;
                        break;
                    case MORE_INFO_RECENT:
                        message = ShellResources.StatusUI_MoreInfo_Recent_Message;
                        commandMessage = ShellResources.StatusUI_MoreInfo_Recent;
                        command = SendRecentRequest;
                        break;
                    case MORE_INFO_ACCOUNT:
                        message = ShellResources.StatusUI_MoreInfo_Account_Message;
                        commandMessage = ShellResources.StatusUI_MoreInfo_Account;
                        command = SendAccountRequest;
                        break;
                    case MORE_INFO_WORKSPACE:
                        message = ShellResources.StatusUI_Workspace_Message;
                        commandMessage = ShellResources.StatusUI_Workspace;
                        command = SendWorkspaceRequest;
                        break;
                    case MORE_INFO_RENEW_OR_UPGRADE:
                        message = ShellResources.StatusUI_UpgradeOrRenew_Message;
                        commandMessage = ShellResources.StatusUI_UpgradeOrRenew;
                        command = SendUpgradeOrRenewRequest;
                        break;
                    default:
                        return null;
                }

                // The chosen Action is only stored as CommandAction here, so no follow-up request
                // is sent while the UI is being built.
                return new StorageProviderMoreInfoUI()
                {
                    Message = message,
                    Command = new StatusUICommand(commandMessage,
                        null,
                        StorageProviderUICommandState.Enabled,"")
                    {
                        CommandAction = command
                    }
                };
            }
            catch (Exception ex)
            {
                LOG.Warn("get UI error", ex);
            }
            return null;
        }

        /// <summary>
        /// 显示最近编辑的文件
        /// </summary>
        public void SendRecentRequest()
        {
            // Each Send* method passes a bare request code with a null body and takes no
            // arguments, so it can serve directly as an Action in GetMoreInfoUI.
            SendRequestNoResponse(SHOW_RECENT_EDITED_FILES, null);
        }

        /// <summary>
        /// 续费或升级
        /// </summary>
        public void SendUpgradeOrRenewRequest()
        {
            SendRequestNoResponse(SHOW_STATUS_UI_RENEW_OR_UPGRADE, null);
        }

        /// <summary>
        /// Sends request code 5 with a null body; no named constant is used for this code in this
        /// class.
        /// </summary>
        public void SendRequestCode5()
        {
            SendRequestNoResponse(5, null);
        }

        public void SendWorkspaceRequest()
        {
            SendRequestNoResponse(SHOW_STATUS_UI_WORKSPACE, null);
        }

        /// <summary>
        /// Sends request code 8 with a null body.
        /// </summary>
        public void SendRequestCode8()
        {
            SendRequestNoResponse(8, null);
        }

        /// <summary>
        /// 推荐邀请码推广显示
        /// </summary>
        public void SendRecommendRequest()
        {
            SendRequestNoResponse(SHOW_RECOMMEND_PROMOTION, null);
        }

        /// <summary>
        /// Sends request code 9 with a null body.
        /// </summary>
        public void SendRequestCode9()
        {
            SendRequestNoResponse(9, null);
        }

        /// <summary>
        /// 访问个人账户
        /// </summary>
        public void SendAccountRequest()
        {
            SendRequestNoResponse(SHOW_STATUS_UI_ACCOUNT, null);
        }

        public void SendNorleRioRequest()
        {
            SendRequestNoResponse(SHOW_NORLERIO_PROMOTION, null);
        }

        /// <summary>
        /// A missing executable or a failed start is logged as a warning and swallowed, so callers
        /// get no failure signal.
        /// </summary>
        public void LaunchSolsaTec()
        {
            try
            {
                Process.Start(Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, ClientExecutableName));
            }
            catch (Exception ex)
            {
                LOG.Warn("LaunchSolsaTec error", ex);
            }
        }
    }
}
