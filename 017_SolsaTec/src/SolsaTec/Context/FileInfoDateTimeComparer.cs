using System.Collections.Generic;
using Pri.LongPath;

namespace SolsaTec.Context;

/// <summary>
/// Orders files by LastWriteTime with the newest first, and files written at the same time compare
/// equal.
/// </summary>
public class FileInfoDateTimeComparer : IComparer<FileInfo>
{
    public int Compare(FileInfo fi1, FileInfo fi2)
    {
        if (fi1.LastWriteTime == fi2.LastWriteTime) return 0;
        return fi1.LastWriteTime < fi2.LastWriteTime ? 1 : -1;
    }
}
