/*
 * Sorts FileInfo objects newest first by returning 1 when the first file was written earlier;
 * equal write times compare as 0.
 */
using Pri.LongPath;
using System.Collections.Generic;

namespace SolsaTec.Context
{
    public class FileInfoDateTimeComparer : IComparer<FileInfo>
    {
        public int Compare(FileInfo fi1, FileInfo fi2)
        {
            if (fi1.LastWriteTime == fi2.LastWriteTime)
            {
                return 0;
            }
            else if (fi1.LastWriteTime < fi2.LastWriteTime)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
