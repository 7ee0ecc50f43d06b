using System;
using System.Linq;
namespace SolsaTec.Disk
{
    /// <summary>
    /// Watches bound root directories for local changes to upload.
    /// </summary>
    public interface DiskWatcher
    {
        /// <summary>
        /// Binding a directory will watch the incoming upload commands in the directory
        /// </summary>
        Boolean RootReadyToWatch(string root);

        /// <summary>
        /// Remove a directory from watching
        /// </summary>
        Boolean RemoveWatchedRoot(string root);

        /// <summary>
        /// Stop the watcher. Should be called at the exit of the program
        /// </summary>
        void Stop();
    }
}
