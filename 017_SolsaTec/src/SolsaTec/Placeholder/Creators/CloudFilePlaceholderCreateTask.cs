using System;
using log4net;
using Renlenia.StorageProvider;
using SolsaTec.Commands;
using SyvoNor.Utils;

namespace SolsaTec.Placeholder.Creators
{
    /// <summary>
    /// Creates the Cloud Files placeholder of a downstream object (a file or folder whose content
    /// is fetched on open). The placeholder's file identity is the sandbox id, which is how a
    /// placeholder is traced back to its sandbox.
    /// </summary>
    public static class CloudFilePlaceholderCreateTask
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CloudFilePlaceholderCreateTask));

        public static bool Create(DownstreamObjectCommand command)
        {
            var mtime = new DateTime(DateTimeUtils.UnixEpochSecondsToUtcTicks(command.MTimeInSeconds), DateTimeKind.Utc);
            return Create(command, mtime, mtime);
        }

        public static bool Create(DownstreamObjectCommand command, DateTime? createTime, DateTime? modifiedTime)
        {
            var path = command.RenleniaPath;
            var mtime = modifiedTime ?? new DateTime(DateTimeUtils.UnixEpochSecondsToUtcTicks(command.MTimeInSeconds), DateTimeKind.Utc);
            try
            {
                CloudFileService.Create(path.ToAbsolutePath(), command.ObjectType == SolsaTec.Common.ObjectType.DIRECTORY,
                    mtime, createTime ?? mtime, command.Size, path.Sandbox.ID, command.PopulateOnDemand);
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("Cannot create the placeholder of " + path, e);
                return false;
            }
        }
    }
}
