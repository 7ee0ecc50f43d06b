using System;
using log4net;
using Newtonsoft.Json;
using SolsaTec.Badge.Models;

namespace SolsaTec.Badge.Network.EventSource
{
    /// <summary>
    /// Applies the badge server's events: the stream's own machine id once connected, members
    /// joining and leaving a document, and notices sent to this machine (an invitation to edit
    /// online).
    /// </summary>
    public static class BadgeEventHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BadgeEventHandler));

        public const string Connected = "connected";
        public const string MemberJoin = "join";
        public const string MemberLeave = "leave";
        public const string Notify = "notify";
        public const string JoinCoEditing = "ce:join_ce";

        public static void HandleEvent(BadgeEventData e)
        {
            try
            {
                switch (e.Event)
                {
                    case Connected:
                        BadgeManager.Instance.BadgeNetworkClient?.OnEventStreamServerConnected(e.Data?.Trim('"'));
                        break;
                    case MemberJoin:
                    {
                        var members = JsonConvert.DeserializeObject<MembersData>(e.Data);
                        if (TryGetState(members, out var state)) Dispatch(() => state.AddViewers(members));
                        break;
                    }
                    case MemberLeave:
                    {
                        var members = JsonConvert.DeserializeObject<MembersData>(e.Data);
                        if (TryGetState(members, out var state)) Dispatch(() => state.RemoveViewers(members));
                        break;
                    }
                    case Notify:
                    {
                        var notice = JsonConvert.DeserializeObject<NotifyData>(e.Data);
                        if (notice?.Type == JoinCoEditing && TryGetState(notice, out var state))
                        {
                            Dispatch(() => state.AddInviter(notice.Sender));
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to handle badge event {e.Event}", ex);
            }
        }

        private static bool TryGetState(FileData file, out BadgeState state)
        {
            state = null;
            var controller = BadgeManager.Instance.PluginController;
            return file != null && controller != null && long.TryParse(file.SandboxId, out var sandboxId) &&
                   controller.TryGet(sandboxId, file.Path, out state) && state != null;
        }

        /// <summary>Viewer lists are bound to the window, so they change on its thread.</summary>
        private static void Dispatch(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null) action();
            else dispatcher.Invoke(action);
        }
    }
}
