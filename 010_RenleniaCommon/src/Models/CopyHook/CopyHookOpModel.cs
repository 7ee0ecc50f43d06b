/*
 * Holds one copy-hook operation with source, destination and parent window handle. ToString joins
 * them into one line, for example "operation:X, src:a, dst:b, pHnd:0".
 */
namespace Renlenia.Common.Models.CopyHook
{
    public class CopyHookOpModel
    {
        public CopyHookOperation Operation { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public long ParentHwnd { get; set; }

        public override string ToString()
        {
            return string.Format("operation:{0}, src:{1}, dst:{2}, pHnd:{3}",
                                 Operation, Source, Destination, ParentHwnd);
        }
    }
}
