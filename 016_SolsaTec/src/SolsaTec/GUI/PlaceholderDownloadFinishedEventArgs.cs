/*
 * Carries whether a placeholder download succeeded to handlers of a download-finished event, as a
 * read-only flag.
 */
using System;

namespace SolsaTec.GUI
{
    public class PlaceholderDownloadFinishedEventArgs : EventArgs
    {
        private readonly bool is_downloading_placeholder_succeed_;

        public PlaceholderDownloadFinishedEventArgs(bool downloadSuccess)
        {
            is_downloading_placeholder_succeed_ = downloadSuccess;
        }

        public bool DownloadSuccess
        {
            get { return is_downloading_placeholder_succeed_; }
        }
    }
}
