using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Work on a file that other processes may open meanwhile. A snapshot reads the file with read
    /// sharing only, so no writer changes it during the copy. The break notification of a Windows
    /// opportunistic lock (which would cancel the token) is not requested: the action runs to its
    /// end with a token that is never cancelled.
    /// </summary>
    public static class OplockUtils
    {
        /// <summary>
        /// Copies src to dst as one consistent snapshot.
        /// </summary>
        public static void SnapshotFileByOpLock(string src, string dst)
        {
            using (var input = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var output = new FileStream(dst, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                IOUtils.StreamCopy(input, output);
            }
        }

        /// <summary>
        /// Runs the action on the file and waits for it.
        /// </summary>
        public static void RunWithOpLock(string path, Func<CancellationToken, Task> action)
        {
            using (var cancellation = new CancellationTokenSource())
            {
                action(cancellation.Token).GetAwaiter().GetResult();
            }
        }
    }
}
