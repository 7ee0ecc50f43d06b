/*
 * Exception whose parameterless constructor always carries the fixed message that the state file
 * is corrupted.
 */
using System;

namespace Renlenia.Common.Exceptions
{
    /// <summary>
    /// 表示状态文件损坏导致无法正常读取占位符数据.
    /// </summary>
    public class PlaceholderDataCorruptedException : Exception
    {
        public PlaceholderDataCorruptedException()
            : base("The state file is corrupted.") {
            
        }
    }
}
