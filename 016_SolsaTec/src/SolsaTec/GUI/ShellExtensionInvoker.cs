using System.Diagnostics;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Runs the pending updater found at SolsaTecDir, handing it the running client's path
    /// (ExecPath), and waits until it ends.
    /// </summary>
    public class ShellExtensionInvoker
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ShellExtensionInvoker));

        public string SolsaTecDir { get; set; }

        public string ExecPath { get; set; }

        public void Run()
        {
            var startInfo = new ProcessStartInfo(SolsaTecDir, "\"" + ExecPath + "\"")
            {
                UseShellExecute = false
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                log.Info("Pending updater exited with " + process.ExitCode);
            }
        }
    }
}
