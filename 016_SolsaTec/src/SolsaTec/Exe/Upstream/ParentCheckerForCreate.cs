/*
 * Makes sure every ancestor of a path exists before the path itself is created, stopping at the
 * root. When the parent has no local record, the recursion first handles the parent's own
 * ancestors. Missing directories are therefore created top-down on the server, and each one is
 * then inserted into the local database.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;

namespace SolsaTec.Exe.Upstream
{
    class ParentCheckerForCreate
    {
        private static ILog log = LogManager.GetLogger(typeof(ParentCheckerForCreate));

        public static void CheckAndCreateParents(RenleniaPath objectToCheck)
        {
            RenleniaPath parentPath = objectToCheck.GetParent();
            if (parentPath.IsRoot) return;

            RenleniaObject parent = RenleniaObjectDAO.GetObject(parentPath);

            if (parent == null) // Parents should be created before
            {
                CheckAndCreateParents(parentPath);
                log.Info("The parent dir of current object at " + objectToCheck + " does not exist, we will create it");

                UpdateMetaDataResult res = RenleniaRequestHelper.CreateDirectory(parentPath);
                RenleniaObject obj = RenleniaObject.Builder.DirectoryBuilder(res.path, res.version).Build();

                RenleniaRequestHelper.InsertToLocalDB(obj);
            }
        }
    }
}
