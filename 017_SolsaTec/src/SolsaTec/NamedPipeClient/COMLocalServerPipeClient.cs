/*
 * Forwards provider status changes and a shutdown notice to a local COM server as bodiless request
 * frames with code 1 or 2, through one lazily created instance. A status change is sent only when
 * the storage provider status UI is supported and the status differs from the last one recorded,
 * while the exit notice is sent unconditionally. Each send runs on a thread-pool task, so callers
 * return at once and pipe errors are only logged.
 */
using System;
using log4net;
using SolsaTec.GUI;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;

namespace SolsaTec.NamedPipeClient
{
	public sealed class COMLocalServerPipeClient : AbstractNamedPipeClient
	{
		public const string PipeName = @"\\.\pipe\Renlenia.COMLocalServer.ProviderStatusUIPipe";
		private const byte COMMAND_STATUS_CHANGED = 1;
		private const byte COMMAND_MAIN_APP_EXITING = 2;

		private NotifyIconStatus _providerStatus;

		private COMLocalServerPipeClient() : base(PipeName)
		{
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(COMLocalServerPipeClient));
		private static readonly Lazy<COMLocalServerPipeClient> _instance = new Lazy<COMLocalServerPipeClient>(() => new COMLocalServerPipeClient());

		public static COMLocalServerPipeClient Instance => _instance.Value;

		public void NotifyProviderStatusChangedAsync(NotifyIconStatus status)
		{
			if (!CloudFileUtils.IsStorageProviderStatusUISupported)
			{
				return;
			}
			if (status == _providerStatus)
			{
				return;
			}
			if (Log.IsDebugEnabled)
			{
				Log.Debug($"Sending provider status changed: {status}");
			}

			ReportStatus(COMMAND_STATUS_CHANGED);
			// The status is recorded once the send is queued, not once it succeeds, so a failed
			// send still suppresses a later repeat of the same status.
			_providerStatus = status;
		}

		public void NotifyMainAppExitingAsync()
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug($"Notifying COM server main app is exitting");
			}
			ReportStatus(COMMAND_MAIN_APP_EXITING);
		}

		private void ReportStatus(byte statusCode)
		{
			System.Threading.Tasks.Task.Run(() => {
				try
				{
					var request = NamedPipeFrame.NewEmptyFrame(NamedPipeFrame.REQUEST, statusCode);
					TrySendRequest(request, false);
				}
				catch (NamedPipeException e)
				{
					Log.Warn("Failed to report status to COM Server", e);
				}
			});
		}
	}
}
