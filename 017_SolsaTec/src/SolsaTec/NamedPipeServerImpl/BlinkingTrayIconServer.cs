/*
 * Serves named-pipe requests on the tray-icon pipe. It handles a single command code, which opens
 * a gift-task page with auto-login in the application's embedded viewer. Invalid frames and any
 * other code throw ArgumentException and leave the failure to the base server.
 */
using System;
using SolsaTec.Helpers;
using SyvoNor.NamedPipe;
using static SolsaTec.Helpers.WebUrlHelper;
using log4net;

namespace SolsaTec.NamedPipeServerImpl
{
    public class BlinkingTrayIconServer : AbstractNamedPipeServer
    {
        public BlinkingTrayIconServer() : base(PipeName) { }

        public const string PipeName = @"\\.\pipe\SolsaTec.Wpf.BlinkingTrayIcon";

        private static readonly ILog log = LogManager.GetLogger(typeof(BlinkingTrayIconServer));

        // Tell SolsaTec (with a tray icon) to open a Gift Task page.
        public const byte OpenGiftTaskUrlCommand = 17;


        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            if (!request.IsValid())
            {
                throw new ArgumentException("Request is invalid");
            }

            if (request.Code == OpenGiftTaskUrlCommand)
            {
                return ServeOpenGiftTaskUrlCommand(request);
            }

            throw new ArgumentException("Unsupported request");
        }

        /// <summary>
        /// Builds an auto-login URL for the gift-task page and hands it to the WPF controller
        /// before replying.
        /// </summary>
        private static NamedPipeFrame ServeOpenGiftTaskUrlCommand(NamedPipeFrame request)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Server: Received OpenGiftTaskUrlCommand, opening page...");
            }

            var url = WebUrlHelper.GetNSUrlWithAutoLogin(GetGiftTaskUrl());

            SolsaTec.GUI.RenleniaInteractor.Ui.WpfController.OpenLightAppFile(url);

            // The reply echoes the request's magic number so the client can pair it with its
            // request. Code 225 is the value this document's servers send on success paths.
            return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 225);
        }
    }
}
