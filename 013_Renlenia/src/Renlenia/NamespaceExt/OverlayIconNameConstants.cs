/*
 * File names of the overlay icons for up-to-date, syncing, read-only, lock and online items; the
 * lock entry names the pending icon file.
 */
namespace Renlenia.NamespaceExt
{
    public class OverlayIconNameConstants
    {
        public const string IconUpToDate = "RenleniaUpToDate.ico";

        public const string IconSyncing = "RenleniaSyncing.ico";

        public const string IconReadOnly = "RenleniaReadonly.ico";

        public const string IconLock = "RenleniaPending.ico";

        public const string IconOnline = "RenleniaOnline.ico";
    }
}
