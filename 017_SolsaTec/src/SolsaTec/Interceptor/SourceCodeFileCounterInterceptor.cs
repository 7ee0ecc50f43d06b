using System;
using System.Configuration;
using System.Windows.Forms;
using Downstream;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using log4net;

namespace SolsaTec.Interceptor
{
    /// <summary>
    /// Passes every command through unchanged; its only effect is a one-time warning after many
    /// distinct source files are uploaded.
    /// </summary>
    public class SourceCodeFileCounterInterceptor : CommandInterceptor<ICommand>
    {
        // <summary>
        // we are expecting no source code file yet (so this tool does not work for a long time usually),
        // when the user tries to sync a lot of source code files. So we do this counter.
        // do not persist this counter, cause it is only used in-memory and the counter resets to zero when app restarts.
        // </summary>
        private readonly BloomFilter<string>
            bloomFilter;

        /// <summary>
        /// Counts distinct source files seen since start-up or the last warning.
        /// </summary>
        private int count;

        private readonly int maxnum;

        // capacity of the bloom filter; a larger threshold would require tuning its parameters.
        private const int max = 2000;

        public SourceCodeFileCounterInterceptor()
        {
            bloomFilter = new BloomFilter<string>(max);
            // A missing or non-numeric setting falls back to 500.
            if (!int.TryParse(ConfigurationManager.AppSettings.Get("SourceCodeFileCountThreshold"), out maxnum))
            {
                maxnum = 500;
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(SourceCodeFileCounterInterceptor));

        public (ICommand command, DiscardContext? ctx) Process(ICommand command)
        {
            if (command is UpstreamFileChangeCommand)
            {
                RenleniaPath path = command.RenleniaPath;
                string extension = path.GetExtension();
                string absPath = path.ToAbsolutePath();
                // A false positive from the filter skips counting a new file, so the count can
                // only be too low, never too high.
                if (CodeExtensionUtils.IsSourceCode(extension) && !bloomFilter.Contains(absPath))
                {
                    bloomFilter.Add(absPath);
                    ++count;
                }

                // Resetting both counter and filter means the warning repeats only after another
                // full batch of new files.
                if (count > maxnum)
                {
                    count = 0;
                    bloomFilter.Clear();
                    RenleniaInteractor.Ui.AsyncShowNotification(ToolTipIcon.Warning, StringResources.TIPS_TITLE,
                        StringResources.DONOT_SYNC_CODE_FILES,
                        () => { bool b = WebUrlHelper.OpenWebSiteUrl(StringResources.DOCUMENTS_URL, false); },
                        false);
                }
            }

            return (command, null);
        }
    }
}
