using Concurrency;
using SyvoNor.Utils;

namespace Renlenia.StorageProvider
{
    /// <summary>
    /// Provide global context of renlenia cloud file service
    /// </summary>
    public abstract class CloudFileServiceBase
    {
        /// <summary>
        /// Access reader-writer lock on file operation.
        /// </summary>
        public static readonly NamedReaderWriterLock RWLock = new NamedReaderWriterLock();
    }
}
