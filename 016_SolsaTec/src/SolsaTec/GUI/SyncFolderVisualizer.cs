using System;
using App.Resources;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Downstream.SandboxRegistry;
using SolsaTec.Visualization;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The sync-folder mind map: a local web host on 127.0.0.1 that serves the tree of every
    /// sync folder (VisualizationHelper's .nkm content), opened in the browser.
    /// </summary>
    public sealed class SyncFolderVisualizer
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SyncFolderVisualizer));

        public static SyncFolderVisualizer Instance { get; } = new SyncFolderVisualizer();

        private HttpListener listener;
        private string hostUrl;

        private SyncFolderVisualizer()
        {
        }

        public bool IsStarted
        {
            get { return listener != null && listener.IsListening; }
        }

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            hostUrl = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(hostUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "SyncFolderVisualizer" }.Start();
            OpenHostUrlInWebBrowser();
        }

        public void OpenHostUrlInWebBrowser()
        {
            WebLinks.OpenUrl(hostUrl);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                try
                {
                    var body = Encoding.UTF8.GetBytes(
                        VisualizationHelper.GetNkmFileContent(SandboxRegistry.Instance.Contexts));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception e)
                {
                    log.Warn("Visualizer request failed", e);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }
    }
}
