/*
 * Creates a directory upstream: ancestors are created first, then the local directory's NTFS
 * attributes are read, the directory is created on the server and the result is recorded in the
 * local database.
 */
using System;
using log4net;
using SolsaTec.Context;
using SolsaTec.Exe.Downstream;
using SolsaTec.Helpers;
using SyvoNor.Utils;
using SolsaTec.Common;

namespace SolsaTec.Exe.Upstream
{
    class UpstreamCreateDirectoryProcessor
    {
        private static ILog log = LogManager.GetLogger(typeof(UpstreamCreateDirectoryProcessor));

        public void Process(UpstreamCommand command)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Process upstream create directory command on " + command.RenleniaPath);
            }

            ParentCheckerForCreate.CheckAndCreateParents(command.RenleniaPath);
            String absPath = command.RenleniaPath.ToAbsolutePath();
            SyvoNor.Utils.NTFSUtils.NTFSAttr attr = SyvoNor.Utils.NTFSUtils.GetNTFSAttr(absPath);
            // Reparse points are skipped only after the parent check, so their ancestors may
            // already have been created.
            if (attr.IsReparsePoint)
            {
                return;
            }
            // When the ACL lacks System access, it is added before the server request.
            if (!attr.IsAclAllowSystem)
            {
                SyvoNor.Utils.NTFSUtils.AddSystemToAclAndResetSubDir(absPath);
            }
            UpdateMetaDataResult res = RenleniaRequestHelper.CreateDirectory(command.RenleniaPath);

            RenleniaObject obj = RenleniaObject.Builder.DirectoryBuilder(res.path, res.version).Build();
            RenleniaRequestHelper.InsertToLocalDB(obj);
        }
    }
}
