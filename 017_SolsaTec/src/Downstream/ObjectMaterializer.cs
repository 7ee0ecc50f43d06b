/*
 * Creates a downstream object on the local NTFS disk, unless the command is a deletion or falls in
 * a placeholder sandbox while on-demand population is on. Materialize first checks the length of
 * the suffixed path and the partition type, then branches on the object type. A directory is
 * created directly or through the cloud placeholder task, and then gets an empty guide file. A
 * file is represented only by its command, serialized to JSON and written as a named stream on the
 * suffixed path. Existing objects and missing parents end the call without changes, and I/O or
 * access errors are logged rather than thrown.
 */
using System;

namespace Downstream
{
    internal class ObjectMaterializer
    {
        /// <summary>
        /// There is no instance state; all other members are static, so callers use Materialize
        /// directly.
        /// </summary>
        public ObjectMaterializer() { }

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ObjectMaterializer));

        public static void Materialize(SolsaTec.Commands.DownstreamObjectCommand command)
        {
            // Deleted commands are skipped before any disk access, and so are placeholder
            // sandboxes when cloud files and on-demand population are both on.
            if (!ShouldMaterialize(command)) return;

            string absolutePath = command.RenleniaPath.ToAbsolutePath();

            // The file branch writes to this suffixed path, so its length is checked up front for
            // both object types: a combined length of 32,001 characters logs and returns, while
            // exactly 32,000 goes on.
            string streamPath = absolutePath + StringPool.GetString(2780);
            if (streamPath.Length > 32_000)
            {
                Logger.Info(StringPool.GetString(2799) + streamPath + StringPool.GetString(2836));
                return;
            }

            // A target that is not on NTFS returns silently, without a log entry.
            if (!SyvoNor.Utils.DirectoryUtils.IsOnNTFSPartition(absolutePath, false, true))
            {
                return;
            }

            // Inside the try blocks, break leaves the whole switch, so each early exit below
            // leaves the disk unchanged.
            switch (command.ObjectType)
            {
                case SolsaTec.Common.ObjectType.DIRECTORY:
                    try
                    {
                        var directoryInfo = new Pri.LongPath.DirectoryInfo(absolutePath);
                        // An existing directory is left as is, and its guide file is not checked
                        // again, because break also skips CreateGuideFile.
                        if (directoryInfo.Exists)
                        {
                            break;
                        }

                        // A root path has no parent, and a missing parent is never created here,
                        // so a command only materializes one level below an existing directory.
                        if (directoryInfo.Parent == null)
                        {
                            break;
                        }

                        if (!directoryInfo.Parent.Exists)
                        {
                            break;
                        }

                        if (SyvoNor.Utils.CloudFileUtils.IsCloudFileEnabled)
                        {
                            var parentPath = command.RenleniaPath.GetParent();

                            // The on-demand check is made only below the sandbox root; when the
                            // parent is the root, the placeholder task is used without that check.
                            if (parentPath != null && !parentPath.IsRoot)
                            {
                                if (SyvoNor.Utils.CloudFileUtils.IsOnDemandPopulationDir(directoryInfo.Parent.FullName))
                                {
                                    Logger.Info(StringPool.GetString(2897) + absolutePath + StringPool.GetString(2962));
                                    break;
                                }
                            }

                            // With cloud files on, the placeholder task is used in place of
                            // DirectoryInfo.Create; the guide file is still written afterwards.
                            SolsaTec.Placeholder.Creators.CloudFilePlaceholderCreateTask.Create(command);
                        }
                        else
                        {
                            directoryInfo.Create();
                        }

                        CreateGuideFile(absolutePath);
                    }
                    catch (System.IO.IOException ioException)
                    {
                        // Only I/O and access errors are caught; the command is dropped after the
                        // warning, and this method does not retry it.
                        Logger.Warn(StringPool.GetString(3049) + absolutePath, ioException);
                    }
                    catch (UnauthorizedAccessException accessException)
                    {
                        Logger.Warn(StringPool.GetString(3049) + absolutePath, accessException);
                    }
                    break;
                case SolsaTec.Common.ObjectType.FILE:
                    try
                    {
                        var fileInfo = new Pri.LongPath.FileInfo(absolutePath);
                        // Unlike the directory case, these checks return instead of break; the
                        // result is the same, since nothing follows the switch.
                        if (fileInfo.Exists)
                        {
                            return;
                        }

                        if (fileInfo.Directory == null)
                        {
                            return;
                        }

                        if (!fileInfo.Directory.Exists)
                        {
                            return;
                        }

                        if (SyvoNor.Utils.CloudFileUtils.IsCloudFileEnabled)
                        {
                            if (SyvoNor.Utils.CloudFileUtils.IsOnDemandPopulationDir(fileInfo.Directory.FullName))
                            {
                                return;
                            }
                        }

                        // From here on, absolutePath holds the suffixed path, so the catch blocks
                        // below log that path rather than the object's own.
                        absolutePath += StringPool.GetString(2780);
                        if (absolutePath.Length <= 32_000)
                        {
                            fileInfo = new Pri.LongPath.FileInfo(absolutePath);
                            // An existing shortcut that IsSame reports equal to the command is
                            // kept, which avoids a rewrite; a null result from Read or a differing
                            // shortcut leads to an overwrite.
                            if (fileInfo.Exists)
                            {
                                var shortcut = SolsaTec.Common.EvroTorShortcut.Read(absolutePath);
                                if (shortcut?.IsSame(command) == true)
                                {
                                    return;
                                }
                            }

                            // No object data is fetched here; the command is serialized to JSON by
                            // EvroTorShortcut and stored as a named stream on the suffixed path.
                            SyvoNor.Utils.NTFSUtils.WriteAdsString(absolutePath, StringPool.GetString(3104), new SolsaTec.Common.EvroTorShortcut(command).ToJson(), true);
                        }
                        else
                        {
                            Logger.Warn(StringPool.GetString(2799) + absolutePath + StringPool.GetString(2836));
                        }
                    }

                    catch (System.IO.IOException ioException)
                    {
                        Logger.Warn(StringPool.GetString(3123) + absolutePath, ioException);
                    }
                    catch (UnauthorizedAccessException accessException)
                    {
                        Logger.Warn(StringPool.GetString(3123) + absolutePath, accessException);
                    }

                    break;
                default:
                    // This throw sits outside both try blocks, so an unknown object type reaches
                    // the caller as an ApplicationException.
                    throw new ApplicationException(StringPool.GetString(3182) + command.ObjectType);
            }
        }

        /// <summary>
        /// Builds the marker path from the shortcut guide file name plus the same pooled suffix,
        /// inside the new directory, and leaves any existing file untouched.
        /// </summary>
        private static void CreateGuideFile(string absolutePath)
        {
            string guideFilePath = Pri.LongPath.Path.Combine(absolutePath, SolsaTec.Common.EvroTorShortcut.NS_SYNC_SHORTCUT_GUIDE_FILE_NAME + StringPool.GetString(2780));
            if (!Pri.LongPath.File.Exists(guideFilePath))
            {
                // The returned stream is disposed at once, so no handle stays open on the new
                // empty file.
                using (Pri.LongPath.File.Create(guideFilePath)) { }
            }
        }

        /// <summary>
        /// Decides from the command and the cloud settings alone, before any path work.
        /// </summary>
        private static bool ShouldMaterialize(SolsaTec.Commands.DownstreamObjectCommand command)
        {
            if (command.Deleted) return false;

            if (SyvoNor.Utils.CloudFileUtils.IsCloudFileEnabled)
            {
                if (SyvoNor.Utils.CloudFileUtils.IsOnDemandPopulationEnabled)
                {
                    if (command.RenleniaPath.Sandbox.IsPlaceholder) return false;
                }
            }

            return true;
        }
    }
}
