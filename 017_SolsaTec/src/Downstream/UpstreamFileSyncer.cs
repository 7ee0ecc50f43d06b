/*
 * Brings the server record for a local file that has just been synced upstream in line with where
 * the file's data now lives. HandleUpstream reads the local state and picks one of two handlers.
 * With cloud files enabled that state is the pin attribute bits and the placeholder state;
 * otherwise it is a placeholder check. HandleCacheSpaceFile clears the cache-space flag and
 * signature info on the object. HandlePinnedFile sets the cache-space flag to the opposite of the
 * pin state and may attach a signature file, built by HashAndCreateSigFile from a snapshot of the
 * file. Each handler sends the change through ApiEndpoints.UpdateObject as an old/new object pair.
 */
using System;
using System.Runtime.ExceptionServices;
using System.IO;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Extensions;
using SolsaTec.Helpers;
using SolsaTec.Placeholder;
using SyvoNor.Utils;
using RenleniaFile = Pri.LongPath.File;
using CloudFileService = Renlenia.StorageProvider.CloudFileService;
using CF_PLACEHOLDER_STATE = Renlenia.StorageProvider.CfApi.CF_PLACEHOLDER_STATE;

namespace Downstream {
    internal class UpstreamFileSyncer {
        /// <summary>
        /// Attribute bits tested against the value from GetAttributes, cast to int.
        /// </summary>
        private const int FileAttributePinned = 0x80000;
        private const int FileAttributeUnpinned = 0x100000;
        /// <summary>
        /// Files must be strictly larger than this to get a signature, so a file of exactly 65536
        /// bytes gets none.
        /// </summary>
        private const long SignatureThresholdBytes = 65536L;

        public UpstreamFileSyncer() {
        }
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UpstreamFileSyncer));
        /// <summary>
        /// Control falls through with no server update in two cases: an unpinned file whose
        /// placeholder rewrite fails, and a partially on-disk file that carries neither pin bit.
        /// </summary>
        public void HandleUpstream(UpstreamCommand command, RenleniaObject renleniaObject, FileFingerprint fingerprint) {
			RenleniaPath RenleniaPath = command.RenleniaPath;
			if (CloudFileUtils.IsCloudFileEnabled)
			{
				string AbsolutePath = RenleniaPath.ToAbsolutePath();
				FileAttributes attributes = Pri.LongPath.File.GetAttributes(AbsolutePath);
				CF_PLACEHOLDER_STATE placeholderState = CloudFileService.GetPlaceholderState(AbsolutePath);
				// The unpinned bit is checked first, so it wins if both pin bits are set.
				if (((int)attributes & FileAttributeUnpinned) != 0)
				{
					if (placeholderState.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PARTIALLY_ON_DISK))
					{
						HandleCacheSpaceFile(command, renleniaObject, fingerprint);
						return;
					}
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug(StringPool.GetString(133006) + AbsolutePath);
					}
					// A fully local unpinned file is first turned into a placeholder; only when
					// that succeeds is it treated as cache space.
					if (RewriteToPlaceholderTask.TryReplaceWithPlaceholder(RenleniaPath))
					{
						HandleCacheSpaceFile(command, renleniaObject, fingerprint);
						return;
					}
				}
				else
				{
					// Without the unpinned bit, a file whose data is entirely on disk counts as
					// pinned.
					if (!placeholderState.HasFlag(CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PARTIALLY_ON_DISK))
					{
						HandlePinnedFile(command, renleniaObject, fingerprint);
						return;
					}
					if (((int)attributes & FileAttributePinned) != 0)
					{
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug(StringPool.GetString(133045) + AbsolutePath);
						}
						try
						{
							// A null entry is registered before hydrating, so the callback has a
							// slot to record any exception raised for this path.
							CloudFileCallback.UpstreamHydratePlaceholderPathExceptionMap.TryAdd(AbsolutePath, null);
							if (CloudFileService.HydratePlaceholder(AbsolutePath, out var message))
							{
								HandlePinnedFile(command, renleniaObject, fingerprint);
								return;
							}
							if (CloudFileCallback.UpstreamHydratePlaceholderPathExceptionMap.TryGetValue(AbsolutePath, out var value) && value != null)
							{
								// Rethrowing through ExceptionDispatchInfo keeps the original
								// stack trace of the exception the callback recorded.
								ExceptionDispatchInfo.Capture(value).Throw();
								return;
							}
							throw new IOException(message);
						}
						finally
						{
							// The entry is removed on every exit, including success and throws, so
							// stale exceptions never leak into a later hydration of the same path.
							CloudFileCallback.UpstreamHydratePlaceholderPathExceptionMap.TryRemove(AbsolutePath, out var _);
						}
					}
				}
			}
			else
			{
				// Outside cloud-file mode, the path must lie inside the mirror or the precondition
				// fails before any handling.
				Preconditions.CheckArgument(MirrorHelper.IsPathInMirror(RenleniaPath), StringPool.GetString(133080), RenleniaPath, StringPool.GetString(133173));
				if (EvroTorPlaceholder.IsPlaceholder(RenleniaPath.ToAbsolutePath()))
				{
					HandleCacheSpaceFile(command, renleniaObject, fingerprint);
					return;
				}
				HandlePinnedFile(command, renleniaObject, fingerprint);
			}
		}
		private void HandleCacheSpaceFile(UpstreamCommand command, RenleniaObject currentObject, FileFingerprint fingerprint) {
            // Objects that neither use cache space nor have a valid signature are already in the
            // target state, so no update is sent.
            if (currentObject.UseCacheSpace || currentObject.IsSigFileValid) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(string.Format(StringPool.GetString(133250), command.RenleniaPath));
                }
                RenleniaObject renleniaObject = Preconditions.CheckNotNull(currentObject, StringPool.GetString(133347));
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(string.Format(StringPool.GetString(133390), currentObject.NsPath));
                }
                // The new object is derived from the current one plus the fingerprint, with the
                // cache-space flag off and signature info dropped.
                RenleniaObject updatedObject = RenleniaObject.Builder.FileBuilder(currentObject, fingerprint).UseCacheSpace(false).ClearSigInfo().Build();
                ApiEndpoints.UpdateObject(renleniaObject, updatedObject);
            }
        }
        private void HandlePinnedFile(UpstreamCommand command, RenleniaObject currentObject, FileFingerprint fingerprint) {
			RenleniaPath RenleniaPath = command.RenleniaPath;
			string absolutePath = RenleniaPath.ToAbsolutePath();
			bool isPinned = ItemPinHelper.IsDataPinned(RenleniaPath);
			// A valid signature plus a cache-space flag that already equals !isPinned means the
			// record is consistent, so only a log line is written.
			if (currentObject.IsSigFileValid && isPinned != currentObject.UseCacheSpace)
            {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(string.Format(StringPool.GetString(133542), RenleniaPath));
                }
            }
            else {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(string.Format(StringPool.GetString(133629), RenleniaPath));
                }
                // A mismatch means the flag must flip, e.g. isPinned=true and UseCacheSpace=true
                // gives shouldUpdate=true and later UseCacheSpace(false).
                bool shouldUpdate = isPinned == currentObject.UseCacheSpace;
				SignatureEntry sigFileInfo = SignatureEntry.CreateEmpty();
				if (currentObject.IsSigFileValid)
                {
                    sigFileInfo = new SignatureEntry(currentObject.SigFileAbsolutePath, currentObject.SigFileCRC32);
                }
                else
				{
					Pri.LongPath.FileInfo fileInfo = new Pri.LongPath.FileInfo(absolutePath);
					// A signature is computed only when the local length matches the server size
					// and exceeds the threshold.
					if (fileInfo.Length == currentObject.ServerSize)
					{
						if (fileInfo.Length > SignatureThresholdBytes) {
                            var tempFilePath = "";
                            try {
								using (var stream = RenleniaFile.Open(absolutePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
								{
									// Hashing runs on a snapshot so that writes to the live file
									// during hashing do not affect the digest.
									tempFilePath = stream.SnapshotFile();
								}
                                
                                var digestBuilder = DigestBuilder.Create(tempFilePath);
                                digestBuilder.Append2();

                                // A signature file is built only if the snapshot's hash equals the
                                // server's SHA-256, compared ordinally. A mismatch still forces an
                                // update, but with an empty signature entry.
                                if (digestBuilder.Digest.HashBase64.Equals(currentObject.ServerSha256HashBase64,
                                        StringComparison.Ordinal)) {
                                    sigFileInfo = HashAndCreateSigFile(tempFilePath, RenleniaPath);
                                }

                                shouldUpdate = true;
                            }
                            catch (IOException e) {
                                Logger.Warn(string.Format(StringPool.GetString(133726), RenleniaPath), e);
                            }
                            finally {
                                IOUtils.DeleteFileQuietly(tempFilePath);
                            }
                        }
                    }
                }
                // An IOException leaves shouldUpdate as computed from the pin state, possibly skipping the
                // update.
                if (!shouldUpdate) {
                    return;
                }
                var updatedObject = RenleniaObject.Builder.FileBuilder(currentObject, fingerprint).UseCacheSpace(!isPinned).SigFileCRC32(sigFileInfo.Size).SigFilePath(sigFileInfo.Path).Build();
                var updated = false;
                try {
                    ApiEndpoints.UpdateObject(currentObject, updatedObject);
                    updated = true;
                }
                finally {
                    // If the update threw and the signature file was newly created here, it is
                    // deleted so no orphan file is left behind.
                    if (!updated && !currentObject.IsSigFileValid) {
						IOUtils.DeleteFileQuietly(sigFileInfo.Path);
                    }
                }
            }
        }
        private static SignatureEntry HashAndCreateSigFile(string tempFilePath, RenleniaPath RenleniaPath) {
            // Length is checked again on the snapshot, because the file may have changed size
            // after the earlier length check.
            var length = new Pri.LongPath.FileInfo(tempFilePath).Length;
            if (length <= SignatureThresholdBytes) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(string.Format(StringPool.GetString(133853), RenleniaPath, length));
                }
                return SignatureEntry.CreateEmpty();
            }
            try {
                using (var fileStream = RenleniaFile.Open(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    return SignatureFileHelper.BuildSignature(fileStream, RenleniaPath, true);
                }
            }
            catch (IOException e) {
                Logger.Warn(StringPool.GetString(134009), e);
            }
            catch (UnauthorizedAccessException e2) {
                Logger.Warn(StringPool.GetString(134132), e2);
            }
            // Any IO or access failure while building the signature is logged, and an empty entry
            // is returned instead of an exception.
            return SignatureEntry.CreateEmpty();
        }
    }
}
