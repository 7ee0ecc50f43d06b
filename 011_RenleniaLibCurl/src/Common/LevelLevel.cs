/*
 * Internal three-level scale whose numeric values rise from Low at 0 to High at 2.
 */
namespace Renlenia.LibCurl.Common;

internal enum LevelLevel
{
    Low = 0,
    Medium = 1,
    High = 2
}
