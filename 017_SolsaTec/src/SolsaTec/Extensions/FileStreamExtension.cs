/*
 * Copies an open file stream from its start into a new temp file and returns that file's path,
 * deleting the partial file if the copy fails.
 */
using System.IO;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.Extensions
{
    public static class FileStreamExtension
    {
        public static string SnapshotFile(this FileStream fs)
        {
            // Rewinds so that earlier reads don't truncate the copy.
            fs.Seek(0, SeekOrigin.Begin);
            var newFileName = UserDataPathHelper.GetNewTempFileName(fs.Length);
            try
            {
                using (var destFs = File.Open(newFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    IOUtils.StreamCopy(fs, destFs);
                    return newFileName;
                }
            }
            catch
            {
                IOUtils.DeleteFileQuietly(newFileName);
                throw;
            }
        }
    }
}
