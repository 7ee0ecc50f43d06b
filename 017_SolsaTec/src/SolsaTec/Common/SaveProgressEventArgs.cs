/*
 * Carries progress for one Save step: the entry just written, how many entries are written so far
 * including it, and the total queued when Save began.
 */
#region

using System;

#endregion

namespace SolsaTec.Common
{
    public class SaveProgressEventArgs : EventArgs
    {
        public SaveProgressEventArgs(DotNetZipEntry dotNetZipEntry, int entriesSaved, int entriesTotal)
        {
            CurrentZipEntry = dotNetZipEntry;
            EntriesSaved = entriesSaved;
            EntriesTotal = entriesTotal;
        }

        public DotNetZipEntry CurrentZipEntry { get; private set; }

        public int EntriesSaved { get; private set; }

        public int EntriesTotal { get; private set; }
    }
}
