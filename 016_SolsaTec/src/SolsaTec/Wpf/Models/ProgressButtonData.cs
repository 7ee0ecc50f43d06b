/*
 * Holds a progress task callback, two localized display texts and a command in plain settable
 * properties with no logic.
 */
using System.Windows.Input;
using SolsaTec.Wpf.Controls;
using WpfExtensions.Xaml;

namespace SolsaTec.Wpf.Models
{
    public class ProgressButtonData
    {
        public ProgressTaskCallback ProgressTaskCallback { get; set; }
        public I18nSource           ToBeExecutedDisplayText { get; set; }

        public I18nSource CompletedDisplayText { get; set; }

        public ICommand Command { get; set; }
    }
}
