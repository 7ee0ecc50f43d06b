/*
 * Counts distinct source-code file paths seen in upstream file-change commands. Once the count
 * exceeds the bound, it shows a warning balloon whose click opens a link, then starts counting
 * again. It never changes or drops a command.
 */
using App.Resources;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.GUI;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using System;
using System.Configuration;
using System.Windows.Forms;

namespace SolsaTec.Interceptor
{
    /// <summary>
    /// 统计上行的源代码文件变更
    /// 在出现大量源代码文件变更时，弹出提示框，点击提示可打开说明页面
    /// </summary>
    public class SourceCodeFileInterceptor : ICommandProcessor<ICommand>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SourceCodeFileInterceptor));
        private readonly BloomFilter<string> filter;
        /// <summary>
        /// Number of source paths added to the filter since the last reset.
        /// </summary>
        private int accumulator;
        private const int FILTER_SIZE = 2000;
        private readonly int UPPERBOUND;

        public SourceCodeFileInterceptor()
        {
            this.filter = new BloomFilter<string>(FILTER_SIZE);

            // The bound comes from the NEW_FLAG_UPPER_BOUND app setting; a missing or non-numeric
            // value falls back to 500.
            if (!int.TryParse(ConfigurationManager.AppSettings.Get("NEW_FLAG_UPPER_BOUND"), out UPPERBOUND))
            {
                UPPERBOUND = 500;
            }
        }

        public ICommand Process(ICommand command)
        {
            UpstreamFileChangeCommand file = command as UpstreamFileChangeCommand;
            if (file != null)
            {
                RenleniaPath p = command.RenleniaPath;
                string extension = p.GetExtension();
                string path = p.ToAbsolutePath();

                // Paths the filter already reports are not counted again, so repeated changes to
                // one file count once.
                if (CodeExtensionUtils.IsSourceCode(extension) && !filter.Contains(path))
                {
                    filter.Add(path);
                    accumulator++;
                }

                // With the default of 500, the balloon appears on the 501st counted path; then the
                // counter and filter restart from empty.
                if (accumulator > UPPERBOUND)
                {
                    accumulator = 0;
                    filter.Clear();
                    RenleniaGUI.Instance.AsyncShowBalloonMsg(ToolTipIcon.Warning,
                        LocalizedResources.TIPS_TITLE,
                        LocalizedResources.DONOT_SYNC_CODE_FILES,
                        (object sender, System.EventArgs arg) => {
                            WebLinks.OpenUrl(StringTable.DecodeString(193347));
                        });
                }
            }

            return command;
        }
    }
}
