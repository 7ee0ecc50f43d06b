// Stand-in for the cloud files filter (cldflt) behind the CfApi stand-in: it keeps the placeholder
// records, the connected sync roots and their callback tables, and the open transfers. The filter's
// own requests (fetch data, rename, delete ...) are raised with Raise, as Windows would when a
// program opens, renames or deletes a placeholder.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using static Renlenia.StorageProvider.CfApi;

namespace Renlenia.StorageProvider
{
    internal sealed class CloudFilterStandIn
    {
        /// <summary>HRESULT_FROM_WIN32(ERROR_CLOUD_FILE_PROVIDER_NOT_RUNNING).</summary>
        internal const int HR_PROVIDER_NOT_RUNNING = unchecked((int)0x8007016A);

        /// <summary>HRESULT_FROM_WIN32(ERROR_CLOUD_FILE_UNSUCCESSFUL): the provider failed the request.</summary>
        internal const int HR_UNSUCCESSFUL = unchecked((int)0x8007017C);

        internal static readonly CloudFilterStandIn Instance = new CloudFilterStandIn();

        private readonly ConcurrentDictionary<string, Item> items = new ConcurrentDictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<long, Connection> connections = new ConcurrentDictionary<long, Connection>();
        private readonly ConcurrentDictionary<IntPtr, string> handles = new ConcurrentDictionary<IntPtr, string>();
        private readonly ConcurrentDictionary<long, Transfer> transfers = new ConcurrentDictionary<long, Transfer>();
        private long nextKey = 0x1000;

        internal sealed class Item
        {
            public bool IsDirectory;
            public bool InSync;
            public CF_PIN_STATE PinState;
            public byte[] Identity;
            public bool Hydrated;
            public long BytesOnDisk;
            public bool OnDemandPopulation = true;
        }

        internal sealed class Connection
        {
            public long Key;
            public string Root;
            public CF_CALLBACK_REGISTRATION[] Table;
        }

        internal sealed class Transfer
        {
            public long Key;
            public string Path;
            public int? AckStatus;
            public int FailureStatus;
            public long Transferred;
            public long ProgressCompleted;
            public long ProgressTotal;
        }

        internal static string Normalize(string path)
        {
            if (path == null)
            {
                return null;
            }

            if (path.StartsWith(@"\\?\", StringComparison.Ordinal))
            {
                path = path.Substring(4);
            }

            return path.Length > 1 ? path.TrimEnd('\\', '/') : path;
        }

        internal Item Find(string path)
        {
            return items.TryGetValue(Normalize(path), out var item) ? item : null;
        }

        internal int Connect(string root, CF_CALLBACK_REGISTRATION[] table, ref long connectionKey)
        {
            root = Normalize(root);
            if (!Directory.Exists(root))
            {
                return HR_FILE_NOT_FOUND;
            }

            if (connections.Values.Any(c => string.Equals(c.Root, root, StringComparison.OrdinalIgnoreCase)))
            {
                // Another connection already serves this root.
                return HR_CLOUD_FILE_IN_USE;
            }

            var connection = new Connection { Key = Interlocked.Increment(ref nextKey), Root = root, Table = table };
            connections[connection.Key] = connection;
            connectionKey = connection.Key;
            return S_OK;
        }

        internal int Disconnect(long connectionKey)
        {
            return connections.TryRemove(connectionKey, out _) ? S_OK : E_INVALIDARG;
        }

        internal int Unregister(string root)
        {
            root = Normalize(root);
            foreach (var connection in connections.Values.Where(c => string.Equals(c.Root, root, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                connections.TryRemove(connection.Key, out _);
            }

            foreach (var path in items.Keys.Where(p => IsUnder(p, root) || string.Equals(p, root, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                items.TryRemove(path, out _);
            }

            return S_OK;
        }

        internal int GetSyncRootStandardInfo(string path, out CF_SYNC_ROOT_STANDARD_INFO info)
        {
            info = default;
            var connection = ConnectionOf(path);
            if (connection == null)
            {
                return HR_NOT_UNDER_SYNC_ROOT;
            }

            info.ProviderStatus = CF_SYNC_PROVIDER_STATUS.Idle;
            info.ProviderName = string.Empty;
            return S_OK;
        }

        internal int CreatePlaceholder(string baseDirectory, ref CF_PLACEHOLDER_CREATE_INFO info)
        {
            var path = Path.Combine(baseDirectory, info.RelativeFileName);
            var isDirectory = (info.FsMetadata.BasicInfo.FileAttributes & (uint)FileAttributes.Directory) != 0;
            var exists = File.Exists(path) || Directory.Exists(path);
            if (exists && !info.Flags.HasFlag(CF_PLACEHOLDER_CREATE_FLAGS.Supersede))
            {
                return HR_ALREADY_EXISTS;
            }

            if (isDirectory)
            {
                Directory.CreateDirectory(path);
            }
            else
            {
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    stream.SetLength(info.FsMetadata.FileSize);
                }

                if (info.FsMetadata.BasicInfo.LastWriteTime != 0)
                {
                    File.SetLastWriteTime(path, DateTime.FromFileTime(info.FsMetadata.BasicInfo.LastWriteTime));
                }
            }

            var identity = info.FileIdentity == IntPtr.Zero || info.FileIdentityLength <= 0 ? null : new byte[info.FileIdentityLength];
            if (identity != null)
            {
                Marshal.Copy(info.FileIdentity, identity, 0, identity.Length);
            }

            items[Normalize(path)] = new Item
            {
                IsDirectory = isDirectory,
                InSync = info.Flags.HasFlag(CF_PLACEHOLDER_CREATE_FLAGS.MarkInSync),
                Identity = identity,
                Hydrated = isDirectory || info.FsMetadata.FileSize == 0,
                OnDemandPopulation = !info.Flags.HasFlag(CF_PLACEHOLDER_CREATE_FLAGS.DisableOnDemandPopulation)
            };
            return S_OK;
        }

        internal int Open(string path, out IntPtr handle)
        {
            path = Normalize(path);
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                handle = new IntPtr(-1);
                return HR_FILE_NOT_FOUND;
            }

            handle = new IntPtr(Interlocked.Increment(ref nextKey));
            handles[handle] = path;
            return S_OK;
        }

        internal void Close(IntPtr handle)
        {
            handles.TryRemove(handle, out _);
        }

        private int WithPlaceholder(IntPtr handle, Func<string, Item, int> action)
        {
            if (!handles.TryGetValue(handle, out var path))
            {
                return E_HANDLE;
            }

            var item = Find(path);
            return item == null ? HR_NOT_A_CLOUD_FILE : action(path, item);
        }

        internal int Convert(IntPtr handle, byte[] identity, CF_CONVERT_FLAGS flags)
        {
            if (!handles.TryGetValue(handle, out var path))
            {
                return E_HANDLE;
            }

            var isDirectory = Directory.Exists(path);
            var item = new Item
            {
                IsDirectory = isDirectory,
                InSync = flags.HasFlag(CF_CONVERT_FLAGS.MarkInSync),
                Identity = identity,
                Hydrated = true,
                OnDemandPopulation = flags.HasFlag(CF_CONVERT_FLAGS.EnableOnDemandPopulation)
            };
            items[path] = item;
            if (!isDirectory && flags.HasFlag(CF_CONVERT_FLAGS.Dehydrate))
            {
                DropData(path, item);
            }

            return S_OK;
        }

        internal int Update(IntPtr handle, CF_FS_METADATA metadata, byte[] identity, CF_UPDATE_FLAGS flags)
        {
            return WithPlaceholder(handle, (path, item) =>
            {
                if (!item.IsDirectory && metadata.BasicInfo.LastWriteTime != 0)
                {
                    if (!item.Hydrated)
                    {
                        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Write))
                        {
                            stream.SetLength(metadata.FileSize);
                        }
                    }

                    File.SetLastWriteTime(path, DateTime.FromFileTime(metadata.BasicInfo.LastWriteTime));
                }

                if (identity != null)
                {
                    item.Identity = identity;
                }

                if (flags.HasFlag(CF_UPDATE_FLAGS.RemoveFileIdentity))
                {
                    item.Identity = null;
                }

                if (flags.HasFlag(CF_UPDATE_FLAGS.MarkInSync))
                {
                    item.InSync = true;
                }

                if (flags.HasFlag(CF_UPDATE_FLAGS.ClearInSync))
                {
                    item.InSync = false;
                }

                if (flags.HasFlag(CF_UPDATE_FLAGS.DisableOnDemandPopulation))
                {
                    item.OnDemandPopulation = false;
                }

                if (flags.HasFlag(CF_UPDATE_FLAGS.EnableOnDemandPopulation))
                {
                    item.OnDemandPopulation = true;
                }

                if (flags.HasFlag(CF_UPDATE_FLAGS.Dehydrate) && !item.IsDirectory)
                {
                    DropData(path, item);
                }

                return S_OK;
            });
        }

        internal int Revert(IntPtr handle)
        {
            return WithPlaceholder(handle, (path, item) =>
            {
                items.TryRemove(path, out _);
                return S_OK;
            });
        }

        internal int Hydrate(IntPtr handle, long offset, long length)
        {
            return WithPlaceholder(handle, (path, item) =>
            {
                if (item.IsDirectory || item.Hydrated)
                {
                    return S_OK;
                }

                var size = new FileInfo(path).Length;
                var parameters = new CF_CALLBACK_PARAMETERS();
                parameters.Union.FetchData.RequiredFileOffset = 0;
                parameters.Union.FetchData.RequiredLength = size;
                var transfer = Raise(CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA, path, parameters);
                if (transfer == null)
                {
                    return HR_PROVIDER_NOT_RUNNING;
                }

                return transfer.FailureStatus != 0 || !item.Hydrated ? HR_UNSUCCESSFUL : S_OK;
            });
        }

        internal int Dehydrate(IntPtr handle)
        {
            return WithPlaceholder(handle, (path, item) =>
            {
                if (!item.IsDirectory)
                {
                    DropData(path, item);
                }

                return S_OK;
            });
        }

        internal int SetInSync(IntPtr handle, CF_IN_SYNC_STATE state)
        {
            return WithPlaceholder(handle, (path, item) =>
            {
                item.InSync = state == CF_IN_SYNC_STATE.InSync;
                return S_OK;
            });
        }

        internal int SetPin(IntPtr handle, CF_PIN_STATE state, CF_SET_PIN_FLAGS flags)
        {
            return WithPlaceholder(handle, (path, item) =>
            {
                if (!flags.HasFlag(CF_SET_PIN_FLAGS.RecurseOnlyChildren))
                {
                    item.PinState = state;
                }

                if (flags.HasFlag(CF_SET_PIN_FLAGS.Recurse) || flags.HasFlag(CF_SET_PIN_FLAGS.RecurseOnlyChildren))
                {
                    foreach (var child in items.Where(p => IsUnder(p.Key, path)))
                    {
                        child.Value.PinState = state;
                    }
                }

                return S_OK;
            });
        }

        internal int GetPlaceholderInfo(IntPtr handle, out CF_PLACEHOLDER_BASIC_INFO basic, out CF_PLACEHOLDER_STANDARD_INFO standard)
        {
            CF_PLACEHOLDER_BASIC_INFO b = default;
            CF_PLACEHOLDER_STANDARD_INFO s = default;
            var hr = WithPlaceholder(handle, (path, item) =>
            {
                var identity = new byte[520];
                var length = item.Identity?.Length ?? 0;
                if (length > 0)
                {
                    Array.Copy(item.Identity, identity, length);
                }

                var inSync = item.InSync ? CF_IN_SYNC_STATE.InSync : CF_IN_SYNC_STATE.NotInSync;
                b = new CF_PLACEHOLDER_BASIC_INFO { PinState = item.PinState, InSyncState = inSync, FileIdentityLength = (uint)length, FileIdentity = identity };
                var onDisk = item.IsDirectory ? 0 : item.Hydrated ? new FileInfo(path).Length : item.BytesOnDisk;
                s = new CF_PLACEHOLDER_STANDARD_INFO { OnDiskDataSize = onDisk, ValidatedDataSize = onDisk, PinState = item.PinState, InSyncState = inSync, FileIdentityLength = (uint)length, FileIdentity = identity };
                return S_OK;
            });
            basic = b;
            standard = s;
            return hr;
        }

        internal CF_PLACEHOLDER_STATE GetStateByFileName(string name)
        {
            var found = items.FirstOrDefault(p => string.Equals(Path.GetFileName(p.Key), name, StringComparison.OrdinalIgnoreCase));
            if (found.Value == null)
            {
                return CF_PLACEHOLDER_STATE.NoStates;
            }

            var item = found.Value;
            var state = CF_PLACEHOLDER_STATE.Placeholder;
            if (item.InSync)
            {
                state |= CF_PLACEHOLDER_STATE.InSync;
            }

            if (!item.Hydrated)
            {
                state |= CF_PLACEHOLDER_STATE.Partial;
                if (item.BytesOnDisk > 0)
                {
                    state |= CF_PLACEHOLDER_STATE.PartiallyOnDisk;
                }
            }

            if (connections.Values.Any(c => string.Equals(c.Root, found.Key, StringComparison.OrdinalIgnoreCase)))
            {
                state |= CF_PLACEHOLDER_STATE.SyncRoot;
            }

            return state;
        }

        internal int Execute(ref CF_OPERATION_INFO info, ref CF_OPERATION_PARAMETERS parameters)
        {
            if (!connections.ContainsKey(info.ConnectionKey) || !transfers.TryGetValue(info.TransferKey, out var transfer))
            {
                return E_INVALIDARG;
            }

            switch (info.Type)
            {
                case CF_OPERATION_TYPE.TransferData:
                {
                    var data = parameters.Union.TransferData;
                    if (data.CompletionStatus != 0)
                    {
                        transfer.FailureStatus = data.CompletionStatus;
                        return S_OK;
                    }

                    var bytes = new byte[data.Length];
                    Marshal.Copy(data.Buffer, bytes, 0, bytes.Length);
                    using (var stream = new FileStream(transfer.Path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    {
                        stream.Seek(data.Offset, SeekOrigin.Begin);
                        stream.Write(bytes, 0, bytes.Length);
                    }

                    transfer.Transferred += data.Length;
                    var item = Find(transfer.Path);
                    if (item != null)
                    {
                        item.BytesOnDisk = Math.Max(item.BytesOnDisk, data.Offset + data.Length);
                        item.Hydrated = item.BytesOnDisk >= new FileInfo(transfer.Path).Length;
                    }

                    return S_OK;
                }

                case CF_OPERATION_TYPE.RetrieveData:
                {
                    using (var stream = new FileStream(transfer.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var bytes = new byte[parameters.Union.RetrieveData.Length];
                        stream.Seek(parameters.Union.RetrieveData.Offset, SeekOrigin.Begin);
                        var read = stream.Read(bytes, 0, bytes.Length);
                        Marshal.Copy(bytes, 0, parameters.Union.RetrieveData.Buffer, read);
                        parameters.Union.RetrieveData.ReturnedLength = read;
                    }

                    return S_OK;
                }

                case CF_OPERATION_TYPE.AckData:
                    transfer.AckStatus = parameters.Union.AckData.CompletionStatus;
                    return S_OK;
                case CF_OPERATION_TYPE.TransferPlaceholders:
                {
                    // The children are created in the folder being listed; a folder whose listing
                    // is complete is not asked again.
                    var placeholders = parameters.Union.TransferPlaceholders;
                    transfer.AckStatus = placeholders.CompletionStatus;
                    if (placeholders.CompletionStatus != 0)
                    {
                        return S_OK;
                    }

                    uint processed = 0;
                    var size = Marshal.SizeOf(typeof(CF_PLACEHOLDER_CREATE_INFO));
                    for (var i = 0; i < placeholders.PlaceholderCount; i++)
                    {
                        var entry = placeholders.PlaceholderArray + i * size;
                        var created = (CF_PLACEHOLDER_CREATE_INFO)Marshal.PtrToStructure(entry, typeof(CF_PLACEHOLDER_CREATE_INFO));
                        Marshal.WriteInt32(entry, (int)Marshal.OffsetOf(typeof(CF_PLACEHOLDER_CREATE_INFO), "Result"),
                            CreatePlaceholder(transfer.Path, ref created));
                        processed++;
                    }

                    parameters.Union.TransferPlaceholders.EntriesProcessed = processed;
                    var folder = Find(transfer.Path);
                    if (folder != null && placeholders.Flags.HasFlag(CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.DisableOnDemandPopulation))
                    {
                        folder.OnDemandPopulation = false;
                    }

                    return S_OK;
                }
                case CF_OPERATION_TYPE.AckDehydrate:
                    transfer.AckStatus = parameters.Union.AckDehydrate.CompletionStatus;
                    return S_OK;
                case CF_OPERATION_TYPE.AckDelete:
                    transfer.AckStatus = parameters.Union.AckDelete.CompletionStatus;
                    return S_OK;
                case CF_OPERATION_TYPE.AckRename:
                    transfer.AckStatus = parameters.Union.AckRename.CompletionStatus;
                    return S_OK;
                case CF_OPERATION_TYPE.RestartHydration:
                    transfer.FailureStatus = 0;
                    transfer.Transferred = 0;
                    return S_OK;
                default:
                    return E_INVALIDARG;
            }
        }

        internal int ReportProgress(long connectionKey, long transferKey, long total, long completed)
        {
            if (!connections.ContainsKey(connectionKey) || !transfers.TryGetValue(transferKey, out var transfer))
            {
                return E_INVALIDARG;
            }

            transfer.ProgressTotal = total;
            transfer.ProgressCompleted = completed;
            return S_OK;
        }

        /// <summary>
        /// Raises a callback of the sync root that holds <paramref name="path"/>, as the filter does;
        /// returns the transfer (with the provider's ack and data), or null when no provider is
        /// connected or it registered no callback of this type.
        /// </summary>
        internal Transfer Raise(CF_CALLBACK_TYPE type, string path, CF_CALLBACK_PARAMETERS parameters)
        {
            path = Normalize(path);
            var connection = ConnectionOf(path);
            var registration = connection?.Table.TakeWhile(r => r.Type != CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NONE).FirstOrDefault(r => r.Type == type);
            if (registration?.Callback == null)
            {
                return null;
            }

            var transfer = new Transfer { Key = Interlocked.Increment(ref nextKey), Path = path };
            transfers[transfer.Key] = transfer;
            var process = Process.GetCurrentProcess();
            var info = new CF_CALLBACK_INFO
            {
                ConnectionKey = connection.Key,
                TransferKey = transfer.Key,
                VolumeDosName = string.Empty,
                NormalizedPath = path,
                FileIdentity = Find(path)?.Identity,
                FileSize = File.Exists(path) ? new FileInfo(path).Length : 0,
                ProcessInfo = new CF_PROCESS_INFO { ProcessId = (uint)process.Id, ImagePath = process.MainModule?.FileName }
            };
            try
            {
                registration.Value.Callback(ref info, ref parameters);
            }
            finally
            {
                transfers.TryRemove(transfer.Key, out _);
            }

            return transfer;
        }

        private Connection ConnectionOf(string path)
        {
            path = Normalize(path);
            return connections.Values.FirstOrDefault(c => string.Equals(c.Root, path, StringComparison.OrdinalIgnoreCase) || IsUnder(path, c.Root));
        }

        private static bool IsUnder(string path, string root)
        {
            return path.Length > root.Length && path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (path[root.Length] == '\\' || path[root.Length] == '/');
        }

        private static void DropData(string path, Item item)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Write))
            {
                var size = stream.Length;
                stream.SetLength(0);
                stream.SetLength(size);
            }

            item.Hydrated = false;
            item.BytesOnDisk = 0;
        }
    }
}
