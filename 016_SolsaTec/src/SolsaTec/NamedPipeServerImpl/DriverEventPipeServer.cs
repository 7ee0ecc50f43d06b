/*
 * Handles notifications sent over a local named pipe and either shows an error balloon to the user
 * or answers a query. ProcessRequest validates the frame, decodes its body as UTF-8 and dispatches
 * on the command code. The two denial codes show a localized balloon naming the file and are
 * answered with a success frame, while the install-instance query returns a frame whose code
 * carries the answer. Unknown codes and invalid frames throw ArgumentException.
 */
using log4net;
using App.Resources;
using SolsaTec.GUI;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using System;
using System.Text;
using System.Windows.Forms;

namespace SolsaTec.NamedPipeServerImpl
{
    public class DriverEventPipeServer : AbstractNamedPipeServer
    {
        private const String PIPE_NAME = @"\\.\pipe\DriverEventPipe";

        /// <summary>
        /// These codes reuse the context-menu server's values, but they cannot clash because each
        /// server listens on its own pipe name.
        /// </summary>
        private const byte READONLY_FILE_OPERATION = 0x20;

        private const byte DELETE_FILE_DENIED = 0x21;

        private const byte IS_INSTALL_INSTANCE = 0x22;

        public DriverEventPipeServer() : base(PIPE_NAME)
        {
        }

        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            Preconditions.CheckNotNull(request);

            if (!request.IsValid())
            {
                throw new System.ArgumentException("obtained invalid named pipe frame");
            }

            // Unlike the context-menu pipe, this body is decoded as UTF-8; a missing body gives
            // null.
            String data = request.Body == null ? null : Encoding.UTF8.GetString(request.Body);

            switch (request.Code)
            {
                case READONLY_FILE_OPERATION:
                    ProcessReadonlyFileDenied(data);
                    break;
                case DELETE_FILE_DENIED:
                    ProcessDeleteFileDenied(data);
                    break;
                // Returns early with its own reply, so this code never receives RESPONSE_SUCCESS.
                case IS_INSTALL_INSTANCE:
                    return ProcessIsInstallInstance(request.MagicNumber);
                default:
                    throw new System.ArgumentException(String.Format("Obtained unknown code: 0x{0:X}", request.Code));
            }

            return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, NamedPipeFrame.RESPONSE_SUCCESS);
        }

        private static void ProcessReadonlyFileDenied(String dataStr)
        {
            // Only the file-name part of the received path goes into the localized message
            // template.
            RenleniaGUI.Instance.AsyncShowBalloonMsg(
                ToolTipIcon.Error, 
                LocalizedResources.RENLENIA_ERROR_TITLE,
                String.Format(LocalizedResources.READONLY_FILE, Pri.LongPath.Path.GetFileName(dataStr)), null);
        }

        private static void ProcessDeleteFileDenied(String dataStr)
        {
            RenleniaGUI.Instance.AsyncShowBalloonMsg(
                ToolTipIcon.Error,
                LocalizedResources.RENLENIA_ERROR_TITLE,
                String.Format(LocalizedResources.CANNOT_DELETE_FILE, Pri.LongPath.Path.GetFileName(dataStr)), null);            
        }

        private static NamedPipeFrame ProcessIsInstallInstance(byte magicNumber)
        {
            // The answer is carried in the reply's code byte, 0xE1 when
            // AccountApi.IsInstallInstance() is true and 0xE2 otherwise, and the body stays empty.
            return NamedPipeFrame.NewEmptyFrame(magicNumber, AccountApi.IsInstallInstance() ? (byte) 0xE1 : (byte) 0xE2);
        }
    }
}
