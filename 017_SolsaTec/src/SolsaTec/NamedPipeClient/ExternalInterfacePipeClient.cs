/*
 * Exposes one instance, built in the static constructor, that asks another process over a named
 * pipe to open its main form by sending command 0x20 and checking the reply. Any exception from
 * that exchange is logged as a warning and not passed on to the caller.
 */
using System;
using log4net;

namespace SolsaTec.NamedPipeClient
{
	public class ExternalInterfacePipeClient : SyvoNor.NamedPipe.AbstractNamedPipeClient
	{
		private static readonly ILog Log;
		private const string PipeName = @"\\.\pipe\NSExternalInterfacePipe";

		public const byte RENLENIA_GUI_COMMAND_OPEN_MAIN_FORM = 0x20;

		static ExternalInterfacePipeClient()
		{
			Log = LogManager.GetLogger(typeof(ExternalInterfacePipeClient));
			Instance = new ExternalInterfacePipeClient();
		}

		private ExternalInterfacePipeClient() : base(PipeName)
		{
		}

		private static ExternalInterfacePipeClient _instance;

		public static ExternalInterfacePipeClient Instance
		{
			get { return _instance; }
			private set { _instance = value; }
		}

		public void OpenMainWindow()
		{
			try
			{
				this.SendRequestCheckResponse(RENLENIA_GUI_COMMAND_OPEN_MAIN_FORM, null);
			}
			catch (Exception e)
			{
				Log.Warn("Failed to open main windows", e);
			}
		}
	}
}
