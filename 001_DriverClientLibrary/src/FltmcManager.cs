namespace DriverClientLibrary
{
    using System;
    using System.Diagnostics;
    using log4net;

    /// <summary>
    /// Loads and unloads minifilters with the filter manager's control program (fltmc).
    /// </summary>
    public class FltmcManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FltmcManager));

        private static readonly Lazy<FltmcManager> LazyInstance = new Lazy<FltmcManager>(() => new FltmcManager());

        /// <summary>
        /// The control program; it needs administrator rights.
        /// </summary>
        internal string FltmcPath { get; set; } = "fltmc.exe";

        public static FltmcManager Instance => LazyInstance.Value;

        public void LoadFilter(string filterName)
        {
            this.Run("load " + filterName);
        }

        public void UnloadFilter(string filterName)
        {
            this.Run("unload " + filterName);
        }

        /// <exception cref="InvalidOperationException">fltmc ended with an error code.</exception>
        private void Run(string arguments)
        {
            var startInfo = new ProcessStartInfo(this.FltmcPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format("fltmc {0} failed ({1}): {2}", arguments, process.ExitCode, output.Trim()));
                }

                Logger.Info("fltmc " + arguments + ": " + output.Trim());
            }
        }
    }
}
