/*
 * Counts distinct source-code files seen in upstream file-change commands and, once the count
 * passes a configured limit, resets and shows a warning notification. Clicking the notification
 * opens the configured home page. Every command, of any type, is returned unchanged, so this
 * observer only watches the stream. The filter of seen paths and the counter are instance state
 * carried across calls to Process, so one instance must see the whole command stream for the count
 * to mean anything.
 */
using System;
using System.Configuration;
using SolsaTec.Commands;
using SolsaTec.Context;
using SolsaTec.GUI;
using SolsaTec.Helpers;
using Renlenia.Common.Helpers;
using SyvoNor.DataStructure;
using SyvoNor.Utils;

namespace SolsaTec.Interceptor
{
    public class SourceCodeFileInterceptor : Observer<ICommand>
    {
        public SourceCodeFileInterceptor()
        {
            _sourceFilter = new BloomFilter<string>(FILTER_WIDTH);
            // The limit comes from app settings; a missing or non-integer value falls back to 500.
            if (!int.TryParse(ConfigurationManager.AppSettings.Get(AppConstants.KEY_MAX_CODE_FILE_SYNC_NUMBER),
                    out _maxSourceToSync))
            {
                _maxSourceToSync = 500;
            }
        }

        private readonly BloomFilter<string> _sourceFilter;
        private int _seenSource;
        private const int FILTER_WIDTH = 2000;
        private readonly int _maxSourceToSync;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SourceCodeFileInterceptor));

        public ICommand Process(ICommand command)
        {
            if (command is UpstreamFileChangeCommand)
            {
                var renleniaPath = command.RenleniaPath;
                var ext = renleniaPath.GetExtension();
                var absolutePath = renleniaPath.ToAbsolutePath();

                if (CodeExtensionUtils.IsSourceCode(ext))
                {
                    // Only a path not already reported by the filter increments the counter, so
                    // repeated changes to one file count once.
                    if (!_sourceFilter.Contains(absolutePath))
                    {
                        _sourceFilter.Add(absolutePath);
                        _seenSource++;
                    }
                }

                // With the limit at 500, the 501st distinct source path triggers this. The counter
                // returns to zero and the filter is cleared, so counting starts over and the
                // warning can fire again later.
                if (_seenSource > _maxSourceToSync)
                {
                    _seenSource = 0;
                    _sourceFilter.Clear();
                    SolsaTec.GUI.RenleniaInteractor.Ui.AsyncShowNotification(System.Windows.Forms.ToolTipIcon.Warning,
                        Downstream.StringResources.TIPS_TITLE, Downstream.StringResources.DONOT_SYNC_CODE_FILES,
                        () => { var _ = WebUrlHelper.OpenWebSiteUrl(AppConstants.CONFIG_HOME_PAGE); });
                }
            }

            return command;
        }
    }
}
