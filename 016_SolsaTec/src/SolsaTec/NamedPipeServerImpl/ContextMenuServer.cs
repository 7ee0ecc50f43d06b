/*
 * Named-pipe server for shell context-menu requests. Each request frame's code selects one of six
 * events, and its body is decoded as a UTF-16 path. The chosen handler is posted to the UI
 * control's thread with BeginInvoke. The server answers with an empty OK frame at once, without
 * waiting for the handler.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using log4net;

namespace SolsaTec.NamedPipeServerImpl
{
	class ContextMenuServer : AbstractNamedPipeServer
	{
		/// <summary>
		/// Hides the base class member of the same name; this is the pipe name passed to the base
		/// constructor.
		/// </summary>
		public new const String SHELL_EXT_PIPE_NAME = "\\\\.\\pipe\\ShellExtContextMenuPipe";

		// Sync with com interface
		private const byte RENLENIA_GUI_COMMAND_PUB_BY_EMAIL = 32;
		private const byte RENLENIA_GUI_COMMAND_PUB_BY_URL = 33;
		private const byte RENLENIA_GUI_COMMAND_SYNC_THIS_FOLDER = 34;
		private const byte RENLENIA_GUI_COMMAND_INVITE_FRIENDS_TO_SYNC = 35;
		private const byte RENLENIA_GUI_COMMAND_CONFIG_SYNC_FOLDER = 36;
		private const byte RENLENIA_GUI_COMMAND_BROWSE_FILE_HISTORY = 37;

		/// <summary>
		/// Only this code is ever sent back; errors surface as exceptions instead.
		/// </summary>
		private const byte RENLENIA_GUI_RESPONSE_OK = 49;

		public event ContextMenuRequestHandle PubByEmailRequestEvent;

		public event ContextMenuRequestHandle PubByLinkRequestEvent;

		public event ContextMenuRequestHandle SyncFolderRequestEvent;

		public event ContextMenuRequestHandle InviteFriendsRequestEvent;

		public event ContextMenuRequestHandle ConfigSyncFolderRequestEvent;

		public event ContextMenuRequestHandle BrowseFileHistoryRequestEvent;

		public delegate void ContextMenuRequestHandle(object sender, String absPath);

		private static ILog log = LogManager.GetLogger(typeof(ContextMenuServer));

		private readonly Control sourceControl;

		public ContextMenuServer(Control sourceControl) : base(SHELL_EXT_PIPE_NAME)
		{
			this.sourceControl = sourceControl;
		}

		protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
		{
			if (!request.IsValid()) {
				throw new ArgumentException("Invalid shell extension request");
			}

			byte[] body = request.Body;
			// Encoding.Unicode is UTF-16 little-endian; a missing body gives a null path to the
			// handler.
			String absPath = (body == null) ? null : Encoding.Unicode.GetString(request.Body);

			ContextMenuRequestHandle handle;
			switch (request.Code) {
				case RENLENIA_GUI_COMMAND_PUB_BY_EMAIL:
					handle = PubByEmailRequestEvent;
					break;

				case RENLENIA_GUI_COMMAND_PUB_BY_URL:
					handle = PubByLinkRequestEvent;
					break;

				case RENLENIA_GUI_COMMAND_SYNC_THIS_FOLDER:
					handle = SyncFolderRequestEvent;
					break;

				case RENLENIA_GUI_COMMAND_INVITE_FRIENDS_TO_SYNC:
					handle = InviteFriendsRequestEvent;
					break;

				case RENLENIA_GUI_COMMAND_CONFIG_SYNC_FOLDER:
					handle = ConfigSyncFolderRequestEvent;
					break;

				case RENLENIA_GUI_COMMAND_BROWSE_FILE_HISTORY:
					handle = BrowseFileHistoryRequestEvent;
					break;

				// Unknown codes throw, as invalid frames do above, before any handler is chosen.
				default:
					throw new ArgumentException("Invalid request code");
			}
			// With no control or no subscriber, the request is dropped but still answered OK.
			if ((sourceControl != null) && (handle != null)) {
				// BeginInvoke runs the handler on the control's thread and returns immediately, so
				// a handler's exception never reaches this method.
				sourceControl.BeginInvoke(handle, this, absPath);
			}
			return NamedPipeFrame.NewEmptyResponse(RENLENIA_GUI_RESPONSE_OK);
		}
	}
}
