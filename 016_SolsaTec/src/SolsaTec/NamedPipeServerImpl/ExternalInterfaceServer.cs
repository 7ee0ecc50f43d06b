/*
 * Serves requests on a named pipe, maps each request code to one of three events, and raises that
 * event on the UI thread of the control given at construction. For the URL and upload codes the
 * body is decoded as UTF-16 text. The OK response is returned right after the event is queued,
 * without waiting for any handler to run.
 */
using System;
using System.Text;
using SyvoNor.Utils;
using System.Windows.Forms;

namespace SolsaTec.NamedPipeServerImpl
{
    class ExternalInterfaceServer : AbstractNamedPipeServer
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ExternalInterfaceServer));

        private readonly Control sourceControl;
        public const string SHELL_EXT_PIPE_NAME = "\\\\.\\pipe\\NSExternalInterfacePipe";

        public delegate void Action();
        public event Action OpenMainFormEvent;
        public event Action<string> OpenCustomUrlEvent;
        public event Action<string> UploadFilesEvent;

        private static readonly System.Text.Encoding encoding = System.Text.Encoding.Unicode;

        public ExternalInterfaceServer(Control sourceControl) : base(SHELL_EXT_PIPE_NAME)
        {
            this.sourceControl = sourceControl;
        }

        private const byte RENLENIA_GUI_COMMAND_OPEN_MAIN_FORM = 0x20;
        private const byte RENLENIA_GUI_COMMAND_OPEN_WEBEDIT_URL = 0x21;
        private const byte RENLENIA_GUI_COMMAND_UPLOAD_FILES = 0x22;

        private const byte RENLENIA_GUI_RESPONSE_OK = 0xE1;

        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            if (!request.IsValid())
            {
                throw new ArgumentException("Invalid shell extension request");
            }
            // Without a control there is no thread to post to, so the request is acknowledged and
            // nothing is raised.
            if (sourceControl == null)
            {
                return NamedPipeFrame.NewEmptyResponse(RENLENIA_GUI_RESPONSE_OK);
            }

            byte[] payload = request.Body;
            Delegate cb = null;
            object[] args = null;
            switch (request.Code) {
            case RENLENIA_GUI_COMMAND_OPEN_MAIN_FORM:
                cb = OpenMainFormEvent;
                break;
            case RENLENIA_GUI_COMMAND_OPEN_WEBEDIT_URL:
                var url = encoding.GetString(payload);
                cb = OpenCustomUrlEvent;
                args = new object[] { url };
                break;
            case RENLENIA_GUI_COMMAND_UPLOAD_FILES:
                string shellFullPath = encoding.GetString(payload);
                cb = UploadFilesEvent;
                args = new object[] { shellFullPath };
                break;
            // Unknown codes throw instead of answering.
            default:
                throw new ArgumentException("Invalid request code");
            }
            // A null cb means the event has no subscribers, and such requests still get the OK
            // response.
            if (cb != null) {
                // Control.BeginInvoke returns at once. args is null for the main-form code,
                // because that event takes no parameters.
                sourceControl.BeginInvoke(cb, args);
            }
            return NamedPipeFrame.NewEmptyResponse(RENLENIA_GUI_RESPONSE_OK);
        }
    }
}
