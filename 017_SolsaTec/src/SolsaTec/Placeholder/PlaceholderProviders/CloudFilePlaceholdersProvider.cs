using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Downstream;
using log4net;
using Renlenia.StorageProvider;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.DAO;
using SyvoNor.Utils;
using Pri.LongPath;
using static Renlenia.StorageProvider.CfApi;

namespace SolsaTec.Placeholder.PlaceholderProviders
{
    /// <summary>
    /// Answers the cloud filter's fetch-placeholders request for an on-demand folder: lists the folder
    /// on the server, records each entry in the on-demand population table (its row id is the file id
    /// of the placeholder created for it), hands the placeholders to the filter, and queues the
    /// populate command that records the children and marks the folder loaded.
    /// </summary>
    public static class CloudFilePlaceholdersProvider
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CloudFilePlaceholdersProvider));

        public static void PopulateDirContent(string localPath, byte[] fileIdentity, long connectionKey, long transferKey,
            CancellationToken token)
        {
            var context = SandboxRegistry.Instance.GetContextByMntPoint(localPath);
            var dirPath = context == null ? null : RenleniaPath.FromAbsolutePath(context.Name, localPath);
            if (dirPath == null)
            {
                AckFetchPlaceholderFailed(connectionKey, transferKey, NTSTATUS.STATUS_CLOUD_FILE_NOT_UNDER_SYNC_ROOT);
                return;
            }

            try
            {
                var entries = new List<CloudFilePopulateEntry>();
                foreach (var bean in ApiEndpoints.ListDirectoryEntities(dirPath))
                {
                    token.ThrowIfCancellationRequested();
                    var command = new DownstreamObjectCommand(dirPath.Sandbox, bean);
                    // Deleted entries and names already in the folder get no placeholder.
                    var absolutePath = command.RenleniaPath.ToAbsolutePath();
                    if (command.Deleted || File.Exists(absolutePath) || Directory.Exists(absolutePath))
                    {
                        continue;
                    }
                    entries.Add(new CloudFilePopulateEntry(OnDemandPopulationDAO.Insert(dirPath, bean), command));
                }

                token.ThrowIfCancellationRequested();
                TransferPlaceholders(localPath, connectionKey, transferKey, entries);
                context.DownstreamQ.Enqueue(new DownstreamDirPopulatedCommand(dirPath, entries));
            }
            catch (OperationCanceledException)
            {
                log.Info("Fetching placeholders was canceled: " + localPath);
                AckFetchPlaceholderFailed(connectionKey, transferKey, NTSTATUS.STATUS_CLOUD_FILE_REQUEST_CANCELED);
            }
            catch (Exception e)
            {
                log.Warn("Fetching placeholders failed: " + localPath, e);
                AckFetchPlaceholderFailed(connectionKey, transferKey, NTSTATUS.STATUS_CLOUD_FILE_UNSUCCESSFUL);
            }
        }

        public static void AckFetchPlaceholderFailed(long connectionKey, long transferKey, int completionStatus)
        {
            var opInfo = NewOperationInfo(connectionKey, transferKey);
            var opParams = new CF_OPERATION_PARAMETERS
            {
                ParamSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_PARAMETERS)),
                Union = new OPERATION_PARAMETERS_UNION
                {
                    TransferPlaceholders = new CfApi.TransferPlaceholders
                    {
                        Flags = CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.None,
                        CompletionStatus = completionStatus,
                    }
                }
            };
            var result = CloudFileService.CloudFileExecute(ref opInfo, ref opParams);
            if (result != 0)
            {
                log.Warn("Failing the fetch-placeholders request failed: " + HResultUtils.GetErrorMessageFromHResult(result));
            }
        }

        /// <summary>
        /// The whole listing goes in one transfer, so the folder is marked complete (the filter does
        /// not ask again); child folders stay on demand.
        /// </summary>
        private static void TransferPlaceholders(string localPath, long connectionKey, long transferKey,
            List<CloudFilePopulateEntry> entries)
        {
            var identities = new List<IntPtr>();
            var size = Marshal.SizeOf(typeof(CF_PLACEHOLDER_CREATE_INFO));
            var array = Marshal.AllocHGlobal(Math.Max(1, size * entries.Count));
            var written = 0;
            try
            {
                var infos = new CF_PLACEHOLDER_CREATE_INFO[entries.Count];
                for (var i = 0; i < entries.Count; i++)
                {
                    var command = entries[i].ObjectCommand;
                    var isDir = command.ObjectType == ObjectType.DIRECTORY;
                    var mtime = new DateTime(DateTimeUtils.UnixEpochSecondsToUtcTicks(command.MTimeInSeconds), DateTimeKind.Utc).ToFileTime();
                    var identity = BitConverter.GetBytes(entries[i].RowId);
                    var identityPtr = Marshal.AllocHGlobal(identity.Length);
                    identities.Add(identityPtr);
                    Marshal.Copy(identity, 0, identityPtr, identity.Length);
                    infos[i] = new CF_PLACEHOLDER_CREATE_INFO
                    {
                        RelativeFileName = Path.GetFileName(command.RenleniaPath.ToAbsolutePath()),
                        FileIdentity = identityPtr,
                        FileIdentityLength = identity.Length,
                        Flags = CF_PLACEHOLDER_CREATE_FLAGS.MarkInSync,
                        FsMetadata = new CF_FS_METADATA
                        {
                            FileSize = isDir ? 0 : command.Size,
                            BasicInfo = new FILE_BASIC_INFO
                            {
                                CreationTime = mtime,
                                ChangeTime = mtime,
                                LastAccessTime = mtime,
                                LastWriteTime = mtime,
                                FileAttributes = (uint)(isDir ? System.IO.FileAttributes.Directory : System.IO.FileAttributes.Normal),
                            }
                        },
                    };
                    Marshal.StructureToPtr(infos[i], array + i * size, false);
                    written++;
                }

                var opInfo = NewOperationInfo(connectionKey, transferKey);
                var opParams = new CF_OPERATION_PARAMETERS
                {
                    ParamSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_PARAMETERS)),
                    Union = new OPERATION_PARAMETERS_UNION
                    {
                        TransferPlaceholders = new CfApi.TransferPlaceholders
                        {
                            Flags = CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.DisableOnDemandPopulation,
                            CompletionStatus = 0,
                            PlaceholderTotalCount = infos.Length,
                            PlaceholderArray = array,
                            PlaceholderCount = (uint)infos.Length,
                        }
                    }
                };
                var result = 0;
                CloudFileServiceBase.RWLock.RunWithWriteLock(localPath,
                    () => { result = CloudFileService.CloudFileExecute(ref opInfo, ref opParams); });
                if (result != 0)
                {
                    throw new System.IO.IOException("Transferring placeholders to " + localPath + " failed: " +
                                                    HResultUtils.GetErrorMessageFromHResult(result));
                }
            }
            finally
            {
                for (var i = 0; i < written; i++)
                {
                    Marshal.DestroyStructure(array + i * size, typeof(CF_PLACEHOLDER_CREATE_INFO));
                }
                Marshal.FreeHGlobal(array);
                identities.ForEach(Marshal.FreeHGlobal);
            }
        }

        private static CF_OPERATION_INFO NewOperationInfo(long connectionKey, long transferKey)
        {
            return new CF_OPERATION_INFO
            {
                StructSize = (uint)Marshal.SizeOf(typeof(CF_OPERATION_INFO)),
                ConnectionKey = connectionKey,
                TransferKey = transferKey,
                Type = CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS,
            };
        }
    }
}
