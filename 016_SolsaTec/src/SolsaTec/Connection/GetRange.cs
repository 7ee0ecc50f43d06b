/*
 * Immutable byte range whose constructor enforces 0 <= start < end, so a range is never empty or
 * negative.
 */
namespace SolsaTec.Connection
{
    using SyvoNor.Utils;

    /// <summary>
    /// 描述一个Get请求Range的一段，比如abc中的b.该Range不同于Http Request,其实不包括end的指向的那个byte
    /// </summary>
    public class GetRange
    {
        private readonly long start;
        private readonly long end;

        public GetRange(long start, long end)
        {
            // (0, 1) covers one byte, while (5, 5) and (-1, 3) both fail this check.
            Preconditions.CheckArgument(start < end && start >= 0, "GetRange起始指针不应大于终止指针或小于0,给出参数是(start:{0}, end:{1})", start, end);
            this.start = start;
            this.end = end;
        }

        public long Start { get { return start; } }

        public long End { get { return end; } }
    }
}
