/*
 * Turns fully downloaded files back into placeholders built from their database records. An
 * instance walks one folder tree on a BackgroundWorker, unpinning folders and replacing each
 * eligible file, then clears its entry in PlaceholderCleanupManager when done. The static
 * TryReplaceWithPlaceholder overloads do the per-file work and are also called directly by the
 * cache cleaner. A file is replaced only when it is not in use, has a record and matches that
 * record. The placeholder is assembled in a temp file, with a JPEG thumbnail stream for images,
 * then moved over the original.
 */
using App.Resources;
using log4net;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SolsaTec.Shared;
using SyvoNor.Utils;
using Pri.LongPath;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using File = Pri.LongPath.File;
using FileInfo = Pri.LongPath.FileInfo;
using RenleniaDirectory = Pri.LongPath.Directory;

namespace SolsaTec.Placeholder
{
    public class RewriteToPlaceholderTask
    {
        private readonly string folderPath;
        private static readonly ILog TAG = LogManager.GetLogger(typeof(RewriteToPlaceholderTask));
        /// <summary>
        /// One worker per task; its handlers are wired once in the constructor.
        /// </summary>
        private readonly BackgroundWorker bgWorker = new BackgroundWorker();

        public RewriteToPlaceholderTask(string folderPath)
        {
            Preconditions.CheckArgument(!string.IsNullOrEmpty(folderPath), "invalid folderPath!");
            this.folderPath = folderPath;
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
        }

        public void StartRewriteAsync()
        {
            // RunWorkerAsync throws when the worker is already running, so a repeat start on the
            // same task is ignored.
            if (bgWorker.IsBusy)
            {
                return;
            }
            TAG.Info("Start replacing file under folder: " + folderPath + " with placeholder!");
            bgWorker.RunWorkerAsync();
        }

        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Rewrite(folderPath);
        }

        private static void Rewrite(string folderPath)
        {
            if (!RenleniaDirectory.Exists(folderPath))
            {
                return;
            }
            // The folder is unpinned before its contents are processed, and each subfolder is
            // unpinned as the recursion reaches it.
            ItemPinHelper.SetPinFlag(folderPath, false);

            var subDirs = RenleniaDirectory.GetDirectories(folderPath);
            foreach (var subDir in subDirs)
            {
                // Reparse points such as junctions and symbolic links are not descended into, so
                // the walk stays inside the folder tree itself.
                if (NTFSUtils.IsReparsePoint(File.GetAttributes(subDir)))
                {
                    continue;
                }
                Rewrite(subDir);
            }
            var files = RenleniaDirectory.GetFiles(folderPath);
            foreach (var file in files)
            {
                // Files that are already placeholders need no work; files that do not map to a
                // sandbox path are skipped too.
                if (EvroTorPlaceholder.IsPlaceholder(file))
                {
                    continue;
                }
                var nsPath = RenleniaPathHelper.GetRenleniaPathFromAbsolutePath(file);
                if (nsPath != null)
                {
                    // The result is not checked, so one file that cannot be replaced does not stop
                    // the rest of the walk.
                    TryReplaceWithPlaceholder(nsPath);
                }
            }
        }

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted is raised even when DoWork throws, so the folder always leaves
            // the map and a later request can start a new rewrite.
            PlaceholderCleanupManager.Instance.RemoveFolderFormMap(folderPath);
        }

        public static DownstreamObjectCommand GenerateDownstreamObjCmdFromNsObj(RenleniaObject nsObj, RenleniaPath newNsPath = null)
        {
            var objType = nsObj.Dir ? ObjectType.DIRECTORY : ObjectType.FILE;
            // Directories carry 0 seconds; files convert the record's UTC ticks to seconds since
            // the Unix epoch.
            var modifiedSeconds = nsObj.Dir ? 0L : DateTimeUtils.UtcTicksToUnixEpochSeconds(nsObj.ModifiedTime);
            var auxInfo = new AuxInfoBean(0L);
            // newNsPath, when given, replaces the record's own path in the command.
            var builder = new DownstreamObjectCommand.Builder(
                newNsPath ?? nsObj.NsPath,
                objType,
                nsObj.Version,
                false,
                SyncSession.GetInstance().DeviceName,
                auxInfo);
            var exAttribute = new ExAttribute(modifiedSeconds);
            builder.Size(nsObj.Size)
                .SHA256HashBase64(nsObj.SHA256HashBase64)
                .Image(nsObj.IsImage)
                .TblId(nsObj.ThumbnailId)
                .ExAttribute(exAttribute);
            return builder.Build();
        }

        public static bool TryReplaceWithPlaceholder(RenleniaPath nsPath)
        {
            if (nsPath == null)
            {
                return false;
            }
            if (nsPath.Sandbox == null)
            {
                return false;
            }
            var absPath = nsPath.ToAbsolutePath();
            if (EvroTorPlaceholder.IsPlaceholder(absPath))
            {
                // An existing placeholder counts as success, so callers treat it as already freed.
                return true;
            }
            // A file open elsewhere is left whole rather than overwritten.
            if (IOUtils.IsFileInUse(new FileInfo(absPath)))
            {
                TAG.Info(StringTable.DecodeString(42921) + absPath);
                return false;
            }
            var nsObj = RenleniaObjectDAO.GetObject(nsPath);
            if (nsObj == null)
            {
                return false;
            }
            // A file whose disk content differs from its record is kept, as the placeholder is
            // built only from the record.
            if (!nsObj.IsSameWithOnDiskFile())
            {
                TAG.Info(string.Format(StringTable.DecodeString(43024), nsPath));
                return false;
            }
            var cmd = GenerateDownstreamObjCmdFromNsObj(nsObj);
            var tmpFilePath = UserDataPathHelper.GetNewTempFileName();
            try
            {
                var fileInfo = new FileInfo(absPath);
                var isReadOnly = fileInfo.IsReadOnly;
                // The read-only flag is cleared so the original can be deleted, and is set again
                // on the new file at the same path after the move.
                if (isReadOnly)
                {
                    fileInfo.IsReadOnly = false;
                }
                // Creates an empty temp file so WriteThumbnail below has a file to attach its
                // stream to.
                using (File.Create(tmpFilePath))
                {
                }
                var placeholder = new EvroTorPlaceholder(cmd);
                if (ImageHelper.IsImageFile(absPath))
                {
                    WriteThumbnail(absPath, tmpFilePath);
                }
                if (placeholder.Write(tmpFilePath))
                {
                    // The new file is unpinned before it replaces the original.
                    ItemPinHelper.SetPinFlag(tmpFilePath, false);
                    if (File.Exists(absPath))
                    {
                        // Deleting first leaves the target name free for the move.
                        File.Delete(absPath);
                    }
                    File.Move(tmpFilePath, absPath);
                    if (isReadOnly)
                    {
                        fileInfo.IsReadOnly = true;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                TAG.Warn("Failed to create placeholder at: " + tmpFilePath, ex);
                return false;
            }
            finally
            {
                // Removes the temp file when anything failed; after a successful move nothing
                // remains at that name.
                IOUtils.DeleteFileQuietly(tmpFilePath);
            }
        }

        private static bool WriteThumbnail(string imageFilePath, string placeholderPath)
        {
            try
            {
                // Thumbnails are requested at 200 by 200; a null result means no thumbnail and
                // returns false.
                using (var thumbnail = ImageHelper.GetThumbnailOfImageFile(imageFilePath, 200, 200))
                {
                    if (thumbnail == null)
                    {
                        return false;
                    }
                    using (var stream = new MemoryStream())
                    {
                        thumbnail.Save(stream, ImageFormat.Jpeg);
                        // The stream is rewound after saving; otherwise the writer would start
                        // reading at the end and find nothing.
                        stream.Position = 0;
                        return EvroTorPlaceholder.WriteThumbnailAdsStream(placeholderPath, stream);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level only and reported as false.
                TAG.Debug(StringTable.DecodeString(43151) + imageFilePath, ex);
                return false;
            }
        }

        public static bool TryReplaceWithPlaceholder(string fileAbsPath)
        {
            // A path outside every registered sandbox returns false without touching the file.
            var context = SandboxRegistry.Instance.FindContextByPath(fileAbsPath);
            if (context == null)
            {
                return false;
            }
            return TryReplaceWithPlaceholder(RenleniaPath.FromAbsolutePath(context.Name, fileAbsPath));
        }

        public static EvroTorPlaceholder RestorePlaceholderData(RenleniaPath nsPath)
        {
            // The null check runs before the try, so a null path throws instead of returning null.
            Preconditions.CheckNotNull(nsPath, StringTable.DecodeString(41221));
            try
            {
                var nsObj = RenleniaObjectDAO.GetObject(nsPath);
                if (nsObj != null)
                {
                    var absPath = nsPath.ToAbsolutePath();
                    // Passing nsPath as the new path makes the command use the caller's path
                    // rather than the one stored in the record.
                    var cmd = GenerateDownstreamObjCmdFromNsObj(nsObj, nsPath);
                    EvroTorPlaceholder.Write(absPath, cmd);
                    return new EvroTorPlaceholder(cmd);
                }
            }
            catch (Exception ex)
            {
                // Any error while reading the record or writing is logged, and the method returns
                // null, as it does when no record exists.
                TAG.Warn(string.Format(StringTable.DecodeString(43250), nsPath), ex);
            }
            return null;
        }
    }
}
