/*
 * Wraps the Marshal COM release calls so that a failed release is logged as a warning instead of
 * thrown, which lets cleanup code call them unconditionally. SafeReleaseComObject lowers the
 * runtime wrapper's reference count by one, while FinalReleaseComObject drops it to zero so the
 * wrapper can no longer be used.
 */
using System;
using System.Runtime.InteropServices;

namespace SolsaTec.Badge.Common.Win32Interops
{
    /// <summary>
    /// Win32 Com组件调用快捷方法
    /// 在长时间运行的任务中，需要<see cref="Marshal.ReleaseComObject"/>释放引用计数
    /// 避免长时间运行的任务中的COM对象无法回收，造成资源泄漏。
    /// </summary>
    public static class ComInterop
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ComInterop));

        /// <summary>
        /// 安全的释放COM，保证进程不出现错误
        /// <para>Reference: https://learn.microsoft.com/en-us/dotnet/api/system.runtime.interopservices.marshal.releasecomobject?view=netframework-4.8.1</para> 
        /// </summary>
        public static void SafeReleaseComObject(object obj)
        {
            // Null is ignored here, because the private helper's log line reads the object's type.
            if (obj != null)
            {
                ReleaseComObject(obj);
            }
        }

        /// <summary>
        ///  安全的强制释放COM，保证进程不出现错误
        /// <para>Reference：https://learn.microsoft.com/en-us/dotnet/api/system.runtime.interopservices.marshal.finalreleasecomobject?view=netframework-4.8.1</para>
        /// </summary>
        public static void FinalReleaseComObject(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }

                // Unlike a single release, this ignores how many references other code holds on
                // the same wrapper.
                Marshal.FinalReleaseComObject(obj);
            }
            catch(Exception e)
            {
                Logger.Warn($"FinalReleaseComObject [{obj.GetType()}:{obj.GetHashCode()}] failed", e);
            }
        }

        /// <summary>
        /// Release the COM object, logging any failure
        /// </summary>
        private static void ReleaseComObject(object obj)
        {
            try
            {
                // Throws, among other cases, when obj is not a COM object; the exception is logged
                // and swallowed.
                Marshal.ReleaseComObject(obj);
            }
            catch(Exception e)
            {
                Logger.Warn($"FinalReleaseComObject [{obj.GetType()}:{obj.GetHashCode()}] failed", e);
            }
        }
    }
}
