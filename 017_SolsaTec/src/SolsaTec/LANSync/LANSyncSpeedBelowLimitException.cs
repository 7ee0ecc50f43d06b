using System.IO;

namespace SolsaTec.LANSync
{
    /// <summary>
    /// 同步速度低于限值异常
    /// </summary>
    /// <remarks>
    /// <para>用于限制同步速度防止网络拥塞</para>
    /// <para>在不限制速度时此异常不会被抛出</para>
    /// </remarks>
    public class LANSyncSpeedBelowLimitException : IOException
    {
        /// <summary>
        /// Derives from IOException, so handlers that catch IOException also catch this one.
        /// </summary>
        public LANSyncSpeedBelowLimitException(string msg) : base(msg)
        {
        }
    }
}
