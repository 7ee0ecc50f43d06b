/*
 * Answers single-frame requests on a named pipe and sends one frame back, always echoing the
 * request's magic number. ProcessRequest checks the frame, then switches on its code. Codes 1, 2
 * and 12 return a status byte worked out from the current user session. Codes 3 to 11 open a
 * window, a view or a web page, and the reply is an empty frame with code 225. The usage-profile
 * result is kept in two instance fields, cachedStatus and lastRefreshTime, so later requests
 * within a minute reuse it instead of recounting events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Renlenia.Common.PubSubEvents;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.DAO;
using SolsaTec.Event;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using LogManager = log4net.LogManager;
using Path = Pri.LongPath.Path;

namespace Downstream
{
    internal class StatusPipeServer : AbstractNamedPipeServer
    {
        private static readonly ILog Log = LogManager.GetLogger(
            typeof(StatusPipeServer));

        /// <summary>
        /// Equal to 1024 * 1024 * 1024 bytes; the downloaded total must be strictly greater than
        /// this to match.
        /// </summary>
        private const int OneGigabyte = 1073741824;

        /// <summary>
        /// IsTrackedFileName compares a file's extension against these entries with the default
        /// string equality of LINQ Contains, so the match is exact and case-sensitive.
        /// </summary>
        private static readonly string[] TrackedExtensions = new string[]
        {
            StringPool.GetString(53708),
            StringPool.GetString(53719),
            StringPool.GetString(53730),
            StringPool.GetString(53741),
            StringPool.GetString(53750),
            StringPool.GetString(53759)
        };

        /// <summary>
        /// Once more than this has passed since lastRefreshTime, GetUsageProfile recomputes instead
        /// of reusing cachedStatus.
        /// </summary>
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(1.0);

        /// <summary>
        /// Null means no profile has been computed yet, which forces a computation on the first
        /// request whatever lastRefreshTime holds.
        /// </summary>
        private byte? cachedStatus = null;

        private DateTime lastRefreshTime = DateTime.UtcNow;

        public StatusPipeServer() :
            base(StringPool.GetString(53649), 2)
        {
        }

        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            // The check skips building the concatenated message when debug logging is off.
            if (Log.IsDebugEnabled)
            {
                Log.Debug(StringPool.GetString(53296) + request);
            }

            // Invalid frames and unknown codes both raise ArgumentException rather than sending a
            // reply frame.
            if (!request.IsValid())
            {
                throw new ArgumentException(StringPool.GetString(53361));
            }

            switch (request.Code)
            {
                case 1:
                    return GetSyncStatus(request);
                case 2:
                    return GetUserType(request);
                case 12:
                    return GetUsageProfile(request);
                case 3:
                    // Codes 3, 7, 9 and 10 all show the main window and then publish an aggregator
                    // event for one view; only the event type differs.
                    RenleniaInteractor.Ui.AsyncShowMainWindow();
                    RenleniaInteractor.EventAggregator.GetEvent<OpenRencentTabEvent>().Publish();
                    break;
                case 4:
                    WebUrlHelper.OpenPricingPage();
                    break;
                case 5:
                    var pricingOpened = WebUrlHelper.OpenTeamPricingPage();
                    break;
                case 6:
                    var workspaceOpened = WebUrlHelper.OpenWorkspace();
                    break;
                case 7:
                    RenleniaInteractor.Ui.AsyncShowMainWindow();
                    RenleniaInteractor.EventAggregator.GetEvent<OpenRecommendTabEvent>().Publish();
                    break;
                case 8:
                    // The web console address is handed to the auto-login opener instead of being
                    // opened directly.
                    WebUrlHelper.OpenNSUrlWithAutoLogin(WebUrlHelper.GetWebConsoleUrl());
                    break;
                case 9:
                    RenleniaInteractor.Ui.AsyncShowMainWindow();
                    RenleniaInteractor.EventAggregator.GetEvent<OpenSettingsViewEvent>().Publish();
                    break;
                case 10:
                    RenleniaInteractor.Ui.AsyncShowMainWindow();
                    RenleniaInteractor.EventAggregator.GetEvent<OpenAccountViewEvent>().Publish();
                    break;
                case 11:
                    // OpenNorleRioFile touches WPF objects, so it is marshalled onto the UI thread.
                    RenleniaInteractor.Ui.WpfController.BeginInvokeOnUiThread(() => { RenleniaInteractor.Ui.WpfController.OpenNorleRioFile(""); });
                    break;
                default:
                    throw new ArgumentException(StringPool.GetString(48811));
            }

            // Only the action codes 3 to 11 reach this point, because the query codes return from
            // inside the switch.
            return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 225);
        }

        /// <summary>
        /// The checks run in a fixed order, and the first match wins. For example, a session that
        /// is both paused and syncing reports 163, because IsPaused is tested before IsSyncing.
        /// </summary>
        private NamedPipeFrame GetSyncStatus(NamedPipeFrame request)
        {
            string body;
            // A null or empty body becomes an empty string, which then always gives 165.
            if (request.Body == null || request.Body.Length == 0)
            {
                body = string.Empty;
            }
            else
            {
                body = StringUtils.UTF8BytesToString(request.Body);
            }

            string userName = UserSession.GetCurrent().UserName ??
                        StringPool.GetString(53430);
            // For the user name "abc", the UTF-8 bytes 61 62 63 encode to "YWJj", so a body ending
            // in "YWJj" passes the suffix check.
            string userNameSuffix = StringUtils.BytesToURLSafeBase64String(System.Text.Encoding.UTF8.GetBytes(userName));
            byte status;
            if (string.IsNullOrEmpty(body))
            {
                status = 165;
            }
            else if (!body.EndsWith(userNameSuffix))
            {
                status = 165;
            }
            else if (!UserSession.IsInited)
            {
                // Code 162 is shared by an uninitialised session and a session that is syncing.
                status = 162;
            }
            else if (UserSession.GetCurrent().IsPaused)
            {
                status = 163;
            }
            else if (UserSession.GetCurrent().IsError ||
                     UserSession.GetCurrent().IsTrafficRateExhausted ||
                     UserSession.GetCurrent().IsAuthFailed ||
                     !RenleniaNetManager.IsOnline)
            {
                status = 164;
            }
            else if (UserSession.GetCurrent().IsSyncing)
            {
                status = 162;
            }
            else
            {
                // Code 161 is returned only when every earlier check has failed.
                status = 161;
            }

            return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, status);
        }

        /// <summary>
        /// An uninitialised session and any exception both give 226. Otherwise the reply code is
        /// TeaUserType cast to a byte.
        /// </summary>
        private NamedPipeFrame GetUserType(NamedPipeFrame request)
        {
            try
            {
                if (!UserSession.IsInited)
                {
                    return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 226);
                }

                int teaUserType = UserSession.GetCurrent().TeaUserType;
                return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, (byte)teaUserType);
            }
            catch (Exception ex)
            {
                Log.Warn(StringPool.GetString(53441), ex);
            }

            return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 226);
        }

        private NamedPipeFrame GetUsageProfile(NamedPipeFrame request)
        {
            NamedPipeFrame namedPipeFrame;
            try
            {
                if (!UserSession.IsInited)
                {
                    return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 226);
                }

                if (this.cachedStatus == null ||
                    DateTime.UtcNow - this.lastRefreshTime > StatusPipeServer.CacheDuration)
                {
                    // The timestamp is set before the events are counted. If counting throws, the
                    // old cachedStatus, or null, stays in place until the next refresh.
                    this.lastRefreshTime = DateTime.UtcNow;
                    List<NSSandbox> sandboxes = SandboxRegistry.SandboxRegistry.Instance.Sandboxes;
                    EventCollector eventCollector = new EventCollector(EventDAO.GetLastId(), sandboxes);
                    // At most 100 events are asked for, so every count below is taken from this
                    // batch only.
                    List<DownstreamEvent> source = eventCollector.GetEvents(100).ToList<DownstreamEvent>();
                    // This is the Unix-epoch seconds value for 24 hours ago, and it is compared
                    // directly with each event's Timestamp.
                    long cutoffTimestamp = DateTimeUtils.UtcTimeToUnixEpochSeconds(DateTime.UtcNow.AddDays(-1.0));
                    // The tiers are checked in order. For example, 50 events with 31 tracked files
                    // give 178, even if they also exceed the other thresholds.
                    if (source.Count < 30)
                    {
                        this.cachedStatus = new byte?(177);
                    }
                    else if (source.Count((DownstreamEvent downstreamEvent) =>
                                 this.IsTrackedEvent(downstreamEvent)) > 30)
                    {
                        this.cachedStatus = new byte?(178);
                    }
                    else if (source.Count((DownstreamEvent downstreamEvent) =>
                                 cutoffTimestamp < downstreamEvent.Timestamp) > 99)
                    {
                        this.cachedStatus = new byte?(179);
                    }
                    else if (UserSession.GetCurrent().FileTransferHistory.TotalDownloadedByte > OneGigabyte)
                    {
                        this.cachedStatus = new byte?(180);
                    }
                    else
                    {
                        this.cachedStatus = new byte?(182);
                    }
                }

                // cachedStatus is non-null here, because it was either set just above or was
                // already set before.
                namedPipeFrame = NamedPipeFrame.NewEmptyFrame(request.MagicNumber, this.cachedStatus.Value);
            }
            catch (Exception ex)
            {
                Log.Warn(StringPool.GetString(53526), ex);
                // A failure returns 226 without changing the cache.
                return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 226);
            }

            return namedPipeFrame;
        }

        /// <summary>
        /// An empty name, or a name without an extension, is never tracked.
        /// </summary>
        private bool IsTrackedFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }

            return StatusPipeServer.TrackedExtensions.Contains(extension);
        }

        private bool IsTrackedEvent(DownstreamEvent downstreamEvent)
        {
            // Only the name part of the event's source path is checked, not its folders.
            return IsTrackedFileName(downstreamEvent.SrcPath.GetName());
        }
    }
}
