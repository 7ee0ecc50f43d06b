/*
 * Uploads a local file to a server namespace, reusing server objects that already hold the same
 * content before sending any bytes. UploadFile opens the file and computes a digest. For a
 * non-empty file it first calls TryCopyExisting, which renames or server-copies a same-content
 * object, or falls back to TryMoveByFileRefNum to detect a local rename by NTFS file reference
 * number. Otherwise the content is uploaded, CreateRemoteFile registers metadata, and a local
 * record is saved through a builder. The open FileStream is handed down so that signatures are
 * built from it while it stays open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Renlenia.Common;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Helpers;
namespace Downstream
{
	internal class FileUploader2 : SyncHandler
	{
		private static ILog Log = LogManager.GetLogger(typeof(FileUploader2));

		public FileUploader2()
			: base()
		{
		}

		/// <summary>
		/// Builds a signature from the stream, records signature.Path and signature.Size on the
		/// builder, then saves the object.
		/// </summary>
		protected void CommitFileObject(RenleniaObject.Builder builder, string sigFilePath, long sigFileCrc32, FileStream fileStream)
		{
			bool committed = false;
			SignatureEntry signature = null;
			try
			{
				signature = CreateSignature(sigFilePath, sigFileCrc32, fileStream, builder.NsPath);
				builder.SigFilePath(signature.Path).SigFileCRC32(signature.Size);
				ApiEndpoints.SaveObject(builder.Build());
				committed = true;
			}
			finally
			{
				// If CreateSignature threw, signature is still null and nothing is deleted; if
				// SaveObject threw, the new signature file is removed so no orphan remains.
				if (!committed && signature != null)
				{
					SyvoNor.Utils.IOUtils.DeleteFileQuietly(signature.Path);
				}
			}
		}

		/// <summary>
		/// Fills a CreateFileParam and sends it to UpdateFileMetaData. When the plan carries a
		/// server digest, size, hash and block list come from it, and the local length and hash
		/// travel in the extended attribute. Otherwise the local digest is used throughout and the
		/// attribute holds only the mtime.
		/// </summary>
		protected UpdateMetaDataResult CreateRemoteFile(ContentDigest localDigest, RenleniaPath path, UploadPlan plan, FileFingerprint fingerprint)
		{
			long mtimeSeconds = SyvoNor.Utils.DateTimeUtils.UtcTicksToUnixEpochSeconds(fingerprint.LastWriteTimeUTCTicks);
			// Write times before the Unix epoch convert to negative seconds and are clamped to 0.
			mtimeSeconds = ((mtimeSeconds < 0) ? 0 : mtimeSeconds);
			CreateFileParam uploadParam = default(CreateFileParam);
			ContentDigest digest = localDigest;
			if (plan.ServerDigest != null)
			{
				uploadParam.exAttr = new ExAttribute(localDigest.Length, localDigest.HashBase64, mtimeSeconds);
				digest = plan.ServerDigest;
			}
			else
			{
				uploadParam.exAttr = new ExAttribute(mtimeSeconds);
			}
			uploadParam.size = digest.Length;
			uploadParam.hashBase64 = digest.HashBase64;
			uploadParam.path = path;
			uploadParam.compressible = plan.Compressible;
			// A full-object name from the plan wins over the digest's block-list record; only one
			// of the two fields is set.
			if (plan.FullObjectNameBase64 != null)
			{
				uploadParam.fullObjectNameBase64 = plan.FullObjectNameBase64;
			}
			else
			{
				uploadParam.blockListNameBase64 = digest.RecordBase64;
			}
			return ApiEndpoints.UpdateFileMetaData(uploadParam);
		}

		public void UploadFile(RenleniaPath path, string localPath, FileFingerprint fingerprint)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("SaveFileToLocation LocalPath:" + path);
			}
			using (FileStream fileStream = Pri.LongPath.File.OpenRead(localPath))
			{
				// The target directory is ensured before any server call, so a rename, copy or
				// create has a parent to land in.
				ItemLocker.EnsureDirectoryExists(path, true);
				DigestBuilder digestBuilder = DigestBuilder.Create(localPath);
				// The same digestBuilder is reused by UploadContent below, so the file is hashed
				// once for both the lookup and the upload.
				digestBuilder.Append2();
				ContentDigest digest = digestBuilder.Digest;
				if (Log.IsDebugEnabled)
				{
					Log.Debug("boolToString(isLocalFileReadable): True, localFileHashBase64:" + digest.HashBase64);
				}
				// The short-circuit skips reuse for zero-length files, which go straight to
				// upload. A successful reuse is recorded in transfer history with the file size
				// and 0 as the second count.
				if (fingerprint.Size > 0 && TryCopyExisting(path, fileStream, fingerprint, digest))
				{
					UserSession.GetInstance().FileTransferHistory.AddUploaded(path, fingerprint.Size, 0L);
				}
				else
				{
					UploadPlan plan = UploadContent(path, fileStream, localPath, digestBuilder);
					// A server hash error aborts before any metadata is created, so no remote file
					// entry is left behind.
					if (plan.HashError != null)
					{
						throw new ApplicationException("server failed to check the hash of the uploaded file");
					}
					if (Log.IsDebugEnabled)
					{
						Log.Debug(((path != null) ? path.ToString() : null) + "sending " + ((!plan.Compressible) ? "fullObject" : " blockList") + " for file:");
					}
					UpdateMetaDataResult updateMetaDataResult = CreateRemoteFile(digest, path, plan, fingerprint);
					string absolutePath = path.ToAbsolutePath();
					bool inMirror = MirrorHelper.IsPathInMirror(absolutePath);
					bool isPlaceholder = EvroTorPlaceholder.IsPlaceholder(absolutePath);
					bool isPinned = ItemPinHelper.IsDataPinned(path);
					// Cache space is used only for a mirrored, non-placeholder, unpinned path; for
					// example, a mirrored but pinned file gets false.
					bool useCacheSpace = inMirror && !isPlaceholder && !isPinned;
					RenleniaObject.Builder builder = RenleniaObject.Builder.FileBuilder(updateMetaDataResult.path, fingerprint, updateMetaDataResult.version, digest.HashBase64).UseCacheSpace(useCacheSpace);
					// With a server digest, the local length and hash are kept as local extended
					// attributes and the object is saved without a signature. Otherwise
					// CommitFileObject builds a fresh signature with no source (null path, CRC
					// -1).
					if (plan.ServerDigest != null)
					{
						if (Log.IsDebugEnabled)
						{
							Log.Debug("setting local_exAttr");
						}
						ContentDigest serverDigest = plan.ServerDigest;
						builder.LocalExAttr(new LocalNSExAttribute(serverDigest.Length, serverDigest.HashBase64));
						ApiEndpoints.SaveObject(builder.Build());
					}
					else
					{
						CommitFileObject(builder, null, -1L, fileStream);
					}
				}
			}
		}

		/// <summary>
		/// Returns false if a file still exists locally at the source path, because taking it over
		/// would lose that file. Returns true if the path has no lock, and false if another machine
		/// holds it.
		/// </summary>
		private bool CanMoveFrom(RenleniaPath path)
		{
			if (Pri.LongPath.File.Exists(path.ToAbsolutePath()))
			{
				return false;
			}
			NSSandboxContext nSSandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContext(path.Sandbox);
			LockInfo lockInfo = nSSandboxContext.GetLockInfo(path);
			if (lockInfo == null)
			{
				return true;
			}
			if (!lockInfo.IsLockedByThisMachine())
			{
				return false;
			}
			// For a lock held by this machine, the server lock is released and the returned order
			// stamp is applied locally before the move is allowed.
			try
			{
				ServerLockResult serverLockResult = ApiEndpoints.UpdateFileLock(path, false, false);
				nSSandboxContext.UpstreamUnlock(path, serverLockResult.OperationOrderStamp);
				return true;
			}
			catch (RequestException ex)
			{
				if (ex.ErrorCode.Equals("E_LOCKED"))
				{
					Log.Warn("Someone else locked this file:" + path, ex);
				}
				else if (ex.ErrorCode.Equals("E_NOT_LOCKED"))
				{
					Log.Warn("It's NOT locked by us. " + path, ex);
				}
				else
				{
					// E_LOCKED, E_NOT_LOCKED and E_BAD_PARAM are logged and yield false; any other
					// error code propagates.
					if (!ex.ErrorCode.Equals("E_BAD_PARAM"))
					{
						throw;
					}
					Log.Warn("File not existed. No need to lock it. " + path, ex);
				}
				return false;
			}
		}

		/// <summary>
		/// If the new file's NTFS reference number matches a known object whose source can be
		/// moved, the new path is treated as a rename of it. The server object is renamed and the
		/// record cloned with signature info cleared. The old signature is copied when the object
		/// is not marked server-different and the copy is valid. The record is replaced, and
		/// FileUploader uploads the file against the new object. Returns false otherwise.
		/// </summary>
		private bool TryMoveByFileRefNum(RenleniaPath path, FileStream fileStream, FileFingerprint fingerprint)
		{
			long fileRefNum;
			if (SyvoNor.Utils.NTFSUtils.TryGetFileReferenceNumber(path.ToAbsolutePath(), out fileRefNum))
			{
				RenleniaObject objectByFileRefNum = RenleniaObjectDAO.GetObjectByFileRefNum(path.Sandbox, fileRefNum);
				if (objectByFileRefNum != null && CanMoveFrom(objectByFileRefNum.NsPath))
				{
					RenleniaObject.Builder builder = RenleniaObject.Builder.CloneFileObject(ApiEndpoints.RenameObject(path, objectByFileRefNum), objectByFileRefNum).ClearSigInfo();
					if (!objectByFileRefNum.IsServerObjectDiffernt)
					{
						SignatureEntry signature = CopySignature(objectByFileRefNum.SigFileAbsolutePath, objectByFileRefNum.SigFileCRC32, builder.NsPath);
						if (signature.IsValid())
						{
							builder.SigFilePath(signature.Path).SigFileCRC32(signature.Size);
						}
					}
					RenleniaObject renleniaObject = builder.Build();
					ApiEndpoints.ReplaceObject(objectByFileRefNum, renleniaObject);
					new FileUploader().UploadFile(fileStream.Name, fingerprint, renleniaObject);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Looks up local records with the same hash and length. The reference-number fallback runs
		/// only when that list is empty; if candidates exist but all fail, this returns false
		/// without trying it. The first pass needs read-write access and a movable source, and
		/// renames that object on the server to the new path.
		/// </summary>
		private bool TryCopyExisting(RenleniaPath path, FileStream fileStream, FileFingerprint fingerprint, ContentDigest digest)
		{
			NSSandboxContext nSSandboxContext = SandboxRegistry.SandboxRegistry.Instance.GetContext(path.Sandbox);
			List<RenleniaObject> sameRenleniaObjects = RenleniaObjectDAO.GetSameRenleniaObjects(path.Sandbox, digest.HashBase64, digest.Length);
			if (sameRenleniaObjects.Count == 0)
			{
				return TryMoveByFileRefNum(path, fileStream, fingerprint);
			}
			bool isPinned = ItemPinHelper.IsDataPinned(path);
			foreach (RenleniaObject item in sameRenleniaObjects)
			{
				if (SandboxACL.HasReadWriteCap(nSSandboxContext.GetPathCaps(item.NsPath)) && CanMoveFrom(item.NsPath))
				{
					if (Log.IsDebugEnabled)
					{
						Log.Debug(string.Format("It seems we can we copied from existing file({0}) to new file({1}) on server", item.NsPath, path));
					}
					try
					{
						UpdateMetaDataResult updateMetaDataResult = ApiEndpoints.RenameObject(path, item);
						string absolutePath = updateMetaDataResult.path.ToAbsolutePath();
						bool inMirror = MirrorHelper.IsPathInMirror(absolutePath);
						bool isPlaceholder = EvroTorPlaceholder.IsPlaceholder(absolutePath);
						bool useCacheSpace = inMirror && !isPlaceholder && !isPinned;
						RenleniaObject.Builder builder = RenleniaObject.Builder.FileBuilder(updateMetaDataResult.path, fingerprint, updateMetaDataResult.version, item.SHA256HashBase64).LocalExAttr(item.LocalExAttr).IsImage(item.IsImage).ThumbnailId(item.ThumbnailId)
							.UseCacheSpace(useCacheSpace);
						// When the server object is marked different, no signature is created and
						// the signature fields stay unset.
						if (!item.IsServerObjectDiffernt)
						{
							SignatureEntry signature = CreateSignature(item.SigFileAbsolutePath, item.SigFileCRC32, fileStream, builder.NsPath);
							builder.SigFilePath(signature.Path).SigFileCRC32(signature.Size);
						}
						ApiEndpoints.ReplaceObject(item, builder.Build());
						return true;
					}
					catch (RequestException ex)
					{
						// E_BAD_PARAM on one candidate is logged and the loop tries the next;
						// other request errors propagate.
						if (!"E_BAD_PARAM".Equals(ex.ErrorCode))
						{
							throw;
						}
						if (Log.IsDebugEnabled)
						{
							Log.DebugFormat("Failed copy now due to error:{0}, dest:{1}, src:{2}", ex, item.NsPath, path);
						}
					}
				}
			}
			// Second pass: only read access is needed, so the server is asked to copy the object
			// to the new path (item.Version pins the source revision) and the source is left in
			// place.
			foreach (RenleniaObject item in sameRenleniaObjects)
			{
				if (SandboxACL.HasReadCap(nSSandboxContext.GetPathCaps(item.NsPath)))
				{
					if (Log.IsDebugEnabled)
					{
						Log.Debug(string.Format("It seems we can we copied from existing file({0}) to new file({1}) on server(2)", item.NsPath, path));
					}
					try
					{
						UpdateMetaDataResult updateMetaDataResult = ApiEndpoints.MoveObject(path, item.NsPath, item.Version);
						string absolutePath = updateMetaDataResult.path.ToAbsolutePath();
						bool inMirror = MirrorHelper.IsPathInMirror(absolutePath);
						bool isPlaceholder = EvroTorPlaceholder.IsPlaceholder(absolutePath);
						bool useCacheSpace = inMirror && !isPlaceholder && !isPinned;
						RenleniaObject.Builder builder = RenleniaObject.Builder.FileBuilder(updateMetaDataResult.path, fingerprint, updateMetaDataResult.version, item.SHA256HashBase64).LocalExAttr(item.LocalExAttr).IsImage(item.IsImage).ThumbnailId(item.ThumbnailId)
							.UseCacheSpace(useCacheSpace);
						if (!item.IsServerObjectDiffernt)
						{
							// CommitFileObject is used here so that a failed save also removes the
							// newly created signature.
							CommitFileObject(builder, item.SigFileAbsolutePath, item.SigFileCRC32, fileStream);
						}
						else
						{
							ApiEndpoints.SaveObject(builder.Build());
						}
						return true;
					}
					catch (RequestException ex)
					{
						if (!"E_BAD_PARAM".Equals(ex.ErrorCode))
						{
							throw;
						}
						if (Log.IsDebugEnabled)
						{
							Log.DebugFormat("Failed copy now due to error:{0}, dest:{1}, src:{2}", ex, item.NsPath, path);
						}
					}
				}
			}
			return false;
		}
	}
}
