/*
 * Applies one downstream event from the server to the local disk and to the local object database.
 * ProcessObject is the entry point: directories are created and recorded, and a file under a
 * mirror path that is not pinned becomes a placeholder. Any other file is satisfied by the first
 * of these that works: reusing the file already on disk, copying a local file with the same
 * content, fetching from the event's source peer or the most up-to-date synced peer, and finally
 * downloading from the server. The copy, peer and server routes fill a temporary file and move it
 * into place, letting a sandbox plugin merge it with a conflicting item. The resulting
 * fingerprint, hash, size and signature-file anchors are then stored through AccountApi.
 */
using Renlenia.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Text;

namespace App.Resources
{
    using System.IO;
    using SolsaTec.Common;
    using VirusDetectedException = SolsaTec.Common.VirusDetectedException;
    using SolsaTec.Commands;
    using SyvoNor.Utils;
    using SolsaTec.Exe.Downstream;
    using File = Pri.LongPath.File;
    using FileInfo = Pri.LongPath.FileInfo;
    using Directory = Pri.LongPath.Directory;
    using DirectoryInfo = Pri.LongPath.DirectoryInfo;
    using Path = Pri.LongPath.Path;
    using SolsaTec.DAO;
    using log4net;
    using SolsaTec.Connection;
    using SolsaTec.Shared;
    using SolsaTec.Placeholder;
    using SolsaTec.Helpers;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Net.Sockets;
    using SolsaTec.LANSync;
    using SolsaTec.LANSync.Client;
    using SolsaTec.Context;
    using Rdiff;
    using SolsaTec.Exceptions;

    /// <summary>
    /// TryToDeleteOrRenameDiskItem and IsFileSameAsDB are called unqualified and are not declared
    /// in this class, so they are inherited from DownstreamProcessor; every method below that
    /// replaces a disk item goes through the former first.
    /// </summary>
    internal class DownstreamWriter : DownstreamProcessor
    {
        /// <summary>
        /// Debug messages throughout are wrapped in IsDebugEnabled checks, so their strings are
        /// only built when debug logging is on.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(DownstreamWriter));

        /// <summary>
        /// Returns true only when a file already exists at the event's absolute path and has length
        /// 0; a missing file or any non-empty file gives false. FindLocalFile calls this only for
        /// zero-size events, so an existing empty file counts as already synced.
        /// </summary>
        private bool IsFileEmpty(DownstreamObjectCommand downstreamEvent)
        {
            string path = downstreamEvent. RenleniaPath.ToAbsolutePath();
            if(File.Exists(path))
            {
                FileInfo file = new FileInfo(path);
                if(file.Length == 0)
                {
                    if(log.IsDebugEnabled)
                    {
                        log.DebugFormat("发现文件之前存在但是空白文件: {0}, 跳过重复下载。", downstreamEvent.RenleniaPath);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds anchor information from the signature file recorded for a local object. A CRC32
        /// of -1 or a null signature path means the object has none; these are the same values
        /// PopulateCollection requires of directories. Any exception while reading anchors is
        /// logged and turned into a not-found result, so the caller never fails on a damaged
        /// signature file.
        /// </summary>
        private SigFileInfo LocalAnchorInfo(RenleniaObject no,
            RenleniaPath NutPath)
        {
            if (no.SigFileCRC32 != -1L)
            {
                if (no.SigFileAbsolutePath != null)
                {
                    try
                    {
                        return new SigFileInfo(
                            Crc32Calculator.GetFileAnchorOffsets(no.SigFileAbsolutePath, NutPath),
                            no.SigFileCRC32);
                    }
                    catch (Exception e)
                    {
                        log.Warn("try to get FileAnchorInfo from local prefix file failed:" + no.SigFileAbsolutePath + StringTable.DecodeString(133332), e);
                    }
                }
            }
            return SigFileInfo.CreateNotFound();
        }

        /// <summary>
        /// First reuse tier: decides whether the file already at the target path can stand in for
        /// the download. A default result, with IsInitialSync false, means "not reusable". On
        /// success, ObjectPath carries a Base64 SHA-256, LastEventId carries a byte size, Queue
        /// carries signature anchors, and LocalAttribute or Fingerprint may be filled.
        /// ProcessObject copies these fields into the database record.
        /// </summary>
        private PendingObjectState FindLocalFile(
            DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo)
        {
            PendingObjectState result = new PendingObjectState();
            string localPath = downstreamEvent.RenleniaPath.ToAbsolutePath();
            ExAttribute exAttr = downstreamEvent.ExAttr;
            try
            {
                if(!File.Exists(localPath))
                {
                    // With no file on disk, nothing can be reused, and the fingerprint check
                    // further down is skipped as well.
                    return result;
                }
                // An empty event is matched against an existing empty file without hashing. The
                // stored hash and size are taken from the event, since the file has no content to
                // measure.
                if (downstreamEvent.Size == 0)
                {
                    if (IsFileEmpty(downstreamEvent))
                    {
                        result.IsInitialSync = true;
                        result.ObjectPath = downstreamEvent.SHA256HashBase64;
                        result.LastEventId = downstreamEvent.Size;
                        return result;
                    }
                }
                // Trusts the database record only when IsFileSameAsDB accepts it, so values from
                // localNo are used only for a file that still matches what was last synced.
                if (localNo != null && !localNo.Dir && IsFileSameAsDB(localNo))
                {
                    // 需要从本机已经同步好的文件上，获取校验信息
                    if (!downstreamEvent.IsSameFile(localNo))
                    {
                        // NOOP
                        return result;
                    }
                    else
                    {
                        // Hash and size come from the local record rather than the event, because
                        // the reused bytes are the local ones.
                        result.IsInitialSync = true;
                        result.ObjectPath = localNo.SHA256HashBase64;
                        result.LastEventId = localNo.Size;
                        // With an identical file, the existing signature file is kept. Otherwise
                        // the event's size and hash are attached as LocalNSExAttribute, while
                        // ObjectPath keeps the local hash.
                        if (downstreamEvent.IsIdenticalFile(localNo))
                        {
                            result.Queue = LocalAnchorInfo(localNo, downstreamEvent.RenleniaPath);
                        }
                        else
                        {
                            log.Debug("Non identical file, SigFile ignored.");
                            result.LocalAttribute = new LocalNSExAttribute(downstreamEvent.Size, downstreamEvent.SHA256HashBase64);
                        }
                        return result;
                    }
                }
                // check ex-attr 
                FileInfo fInfo = new FileInfo(localPath);
                long fileLength = fInfo.Length;
                // The file is examined further if its length equals the event size, or equals the
                // original size recorded in the event's ExAttr. Example: event size 500, ExAttr
                // OrigSize 480, local file 480 bytes: the file enters this block through the
                // second test.
                if (fileLength == downstreamEvent.Size ||
                    (exAttr != null && exAttr.IsOrigObjectSet && exAttr.OrigSize == fileLength))
                {
                    // Without an ExAttr, fileTime is DateTime.MinValue. The time test then passes
                    // only for a file whose write time is also MinValue, so in practice only the
                    // hash test can match.
                    DateTime fileTime = exAttr != null
                        ? DateTimeUtils.UnixEpochSecondsToLocalTime(exAttr.ModifiedTimeInSeconds)
                        : DateTime.MinValue;
                    // The whole file is hashed once, and the digest serves both the event-size
                    // test and the ExAttr test below.
                    using (FileStream stream = File.OpenRead(localPath))
                    {
                        ContentHasher hasher = ContentHasher.Create(stream);
                        hasher.ProcessStream();
                        FileDigest digest = hasher.Digest;

                        if (fileLength == downstreamEvent.Size)
                        {
                            // Either the modification time recorded in ExAttr or the content hash
                            // is enough to accept the file. A time match alone still reuses the
                            // file, but without anchors.
                            if (fileTime.Equals(fInfo.LastWriteTime)
                                || downstreamEvent.SHA256HashBase64.Equals(digest.HashBase64))
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.DebugFormat("发现同名文件: {0}, 跳过重复下载。", downstreamEvent.RenleniaPath);
                                }
                                result.IsInitialSync = true;
                                result.LastEventId = fileLength;
                                result.ObjectPath = digest.HashBase64;
                                // we may got a wrong exattr, which belongs to another file with same size.
                                stream.Seek(0, SeekOrigin.Begin);
                                // Anchors are computed only for files over 65536 bytes, and only
                                // when the hash truly matches; GetDownloadedSigFileInfo uses the
                                // same limit. Example: a 65536-byte file gets none, a 65537-byte
                                // file with a matching hash gets anchors.
                                if (fileLength > 65536L)
                                {
                                    if (downstreamEvent.SHA256HashBase64.Equals(digest.HashBase64))
                                    {
                                        result.Queue = Crc32Calculator.GetFileAnchorInfoFromStream(stream, downstreamEvent.RenleniaPath);
                                    }
                                }
                                return result;
                            }
                        }
                        // Fallback for a local copy matching the original object described in
                        // ExAttr rather than the event itself. No anchors are taken here; the
                        // event's size and hash go into LocalAttribute instead.
                        if (exAttr != null )
                        {
                            if (exAttr.IsOrigObjectSet)
                            {
                                if (fileLength == exAttr.OrigSize)
                                {
                                    if (fileTime.Equals(fInfo.LastWriteTime) ||
                                        exAttr.OrigSHA256HashBase64.Equals(digest.HashBase64))
                                    {
                                        if (log.IsDebugEnabled)
                                        {
                                            log.DebugFormat("发现同名文件: {0}, 跳过重复下载。", downstreamEvent.RenleniaPath);
                                        }
                                        result.IsInitialSync = true;
                                        result.LastEventId = fileLength;
                                        result.ObjectPath = digest.HashBase64;
                                        log.Debug("Identical file with wrong exattr, SigFile ignored.");
                                        result.LocalAttribute = new LocalNSExAttribute(downstreamEvent.Size, downstreamEvent.SHA256HashBase64);
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                }
                // check local sync fingerprint
                EvroTorFingerprint fingerprint = EvroTorFingerprint.Read(downstreamEvent.RenleniaPath);
                // Reached when neither size test reused the file. A fingerprint that IsDerivedFile
                // accepts for the event's path and version reuses the file with the event's hash
                // and size, plus the fingerprint's times. Any other fingerprint is logged as dirty
                // and EvroTorFingerprint.Remove is called for the path.
                if (fingerprint != null)
                {
                    if (fingerprint.IsDerivedFile(downstreamEvent.RenleniaPath, downstreamEvent.Version))
                    {
                        result.IsInitialSync = true;
                        result.ObjectPath = downstreamEvent.SHA256HashBase64;
                        result.LastEventId = downstreamEvent.Size;
                        result.Fingerprint = new FileFingerprint(
                            fingerprint.CreateTimeUTCTicks,
                            fingerprint.LastWriteTimeUTCTicks,
                            downstreamEvent.Size);
                    }
                    else
                    {
                        log.InfoFormat("Found dirty file {0}, remove it.", downstreamEvent.RenleniaPath);
                        EvroTorFingerprint.Remove(downstreamEvent.RenleniaPath);
                    }
                }
            }
            catch (IOException e)
            {
                if (log.IsDebugEnabled == true)
                {
                    log.Debug("FindLocalFile failed:" + e);
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up database objects in the same sandbox with the given hash and size, leaving out
        /// the object at excludedPath itself. An empty list means no other local copy is known.
        /// </summary>
        public static List<RenleniaObject> FindSameObjects(string sha256Hash, long size, RenleniaPath excludedPath)
        {
            List<RenleniaObject> result = new List<RenleniaObject>();
            foreach(RenleniaObject nObj in RenleniaObjectDAO.GetSameRenleniaObjects(excludedPath.Sandbox, sha256Hash, size))
            {
                // just get file with same sha256/size
                RenleniaObject no = nObj;
                // Without this exclusion, the target path could be offered as its own source.
                if (!no.NsPath.Equals(excludedPath))
                {
                    result.Add(no);
                }
            }
            return result;
        }

        /// <summary>
        /// Second reuse tier: copies content from another local file with the same hash and size,
        /// falling back to the original hash and size in the event's ExAttr. The first usable
        /// candidate is copied to a temporary file and moved into place by PatchFile. A default
        /// result means nothing was copied, which includes zero-size events, no candidates, or no
        /// candidate that passes the checks.
        /// </summary>
        private PendingObjectState FindLocalSameFile(
            DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo)
        {
            PendingObjectState result = new PendingObjectState();
            if (downstreamEvent.Size == 0)
            {
                // 空文件不需要拷贝啦。
                return result;
            }
            bool isOrigObject = false;
            List<RenleniaObject> dbSameSizeNos = FindSameObjects(downstreamEvent.SHA256HashBase64,
                downstreamEvent.Size, downstreamEvent.RenleniaPath);
            // The ExAttr lookup runs only when the direct hash/size lookup found nothing.
            // isOrigObject records which lookup produced the list, because that changes how the
            // copy is recorded.
            if (dbSameSizeNos.Count == 0)
            {
                if (downstreamEvent.ExAttr != null)
                {
                    if (downstreamEvent.ExAttr.IsOrigObjectSet)
                    {
                        dbSameSizeNos = FindSameObjects(downstreamEvent.ExAttr.OrigSHA256HashBase64,
                            downstreamEvent.ExAttr.OrigSize, downstreamEvent.RenleniaPath);
                        isOrigObject = true;
                    }
                }
            }

            if (dbSameSizeNos.Count == 0)
            {
                return result;
            }

            // Candidates are tried in database order, and the method returns on the first one that
            // passes IsFileSameAsDB and is not a placeholder.
            foreach(RenleniaObject no in dbSameSizeNos)
            {
                if(log.IsDebugEnabled)
                {
                    log.Debug("Try sameObject:" + no.NsPath?.ToString() + StringTable.DecodeString(134351) + (isOrigObject?"Orig":""));
                }
                FileStream stream = null;
                // Each candidate that cannot be opened is skipped. The specific catches must come
                // before IOException, because FileNotFoundException and DirectoryNotFoundException
                // derive from it and C# rejects a base-type catch placed ahead of its derived
                // types.
                try
                {
                    stream = File.OpenRead(no.NsPath.ToAbsolutePath());
                }
                catch (FileNotFoundException /**skiped*/)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Skiped not found:" + no.NsPath?.ToString() + ".");
                    }
                    // retry until no more left
                    continue;
                }
                catch (DirectoryNotFoundException /**skiped*/)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Skiped not found:" + no.NsPath?.ToString() + ".");
                    }
                    // retry until no more left
                    continue;
                }
                catch (UnauthorizedAccessException /**skiped*/)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Skiped not found:" + no.NsPath?.ToString() + ".");
                    }
                    // retry until no more left
                    continue;
                }
                catch (IOException)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Skiped not found:" + no.NsPath?.ToString() + StringTable.DecodeString(134438));
                    }
                    // retry until no more left
                    continue;
                }
                // The using block starts only after a successful open, so the stream is disposed
                // on every later path, including the continue for placeholders.
                using (stream)
                {
                    if (IsFileSameAsDB(no))
                    {
                        // A placeholder has no real content to copy, so the next candidate is
                        // tried.
                        if (EvroTorPlaceholder.IsPlaceholder(no.NsPath.ToAbsolutePath()))
                        {
                            continue;
                        }

                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Found same object:" + no.NsPath?.ToString() + " to:" + downstreamEvent.RenleniaPath?.ToString());
                        }
                        // Hash and size come from the candidate. For an ExAttr-based match these
                        // are the original values, not the event's.
                        result.IsInitialSync = true;
                        result.LastEventId = no.Size;
                        result.ObjectPath = no.SHA256HashBase64;
                        string tmpPath = UserDataPathHelper.GetNewTempFileName(stream.Length);
                        try
                        {
                            // CreateNew fails if the temporary name already exists, so another
                            // file is never overwritten.
                            using (Stream s = File.Open(tmpPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                            {
                                IOUtils.StreamCopy(stream, s);
                            }
                            // For a direct match, the copy is hashed against the event. On a
                            // match, the candidate's signature file is reused for the target path;
                            // on a mismatch, only the anchors are dropped and the copy is still
                            // moved into place.
                            if (!isOrigObject)
                            {
                                if (VerifyFileHash(tmpPath, downstreamEvent.SHA256HashBase64))
                                {
                                    result.Queue = LocalAnchorInfo(no, downstreamEvent.RenleniaPath);
                                }
                            }
                            else
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("mark as non identical for orig file");
                                }
                                result.LocalAttribute = new LocalNSExAttribute(downstreamEvent.Size, downstreamEvent.SHA256HashBase64);
                            }
                            // The access time of the file being replaced is read before PatchFile
                            // moves the copy over it, so it can be restored afterwards.
                            DateTime? originLastAccessTime = GetLastAccessTimeQuietly(downstreamEvent.RenleniaPath);
                            PatchFile(downstreamEvent, localNo, tmpPath, originLastAccessTime);

                        }
                        finally
                        {
                            // After a successful move the temporary path no longer exists, so this
                            // delete only matters when copying or patching threw.
                            IOUtils.DeleteFileQuietly(tmpPath);
                        }
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stores a directory record, replacing localNo when one exists and adding a new object
        /// otherwise. Directories must carry no signature file, checked as a null path and a CRC32
        /// of -1.
        /// </summary>
        private void PopulateCollection(RenleniaObject dir, RenleniaObject localNo)
        {
            Preconditions.CheckArgument(dir.Dir, StringTable.DecodeString(134660));
            Preconditions.CheckArgument(dir.SigFileAbsolutePath == null && dir.SigFileCRC32 == -1L, StringTable.DecodeString(134723));
            if (localNo != null)
            {
                AccountApi.ReplaceObject(localNo, dir);
                return;
            }
            AccountApi.AddObject(dir);
        }

        /// <summary>
        /// Completes the file record with signature-file information and stores it, as a
        /// replacement for localNo or as a new object. If building or storing throws, the signature
        /// file is deleted, so no signature file is left on disk without a record pointing to it.
        /// </summary>
        private void PopulateSigFile(RenleniaObject.Builder build, SigFileInfo sigFileInfo, RenleniaObject localNo)
        {
            bool succeeded = false;
            try
            {
                build.SigFilePath(sigFileInfo.AbsolutePath);
                build.SigFileCRC32(sigFileInfo.Crc32);
                RenleniaObject file = build.Build();
                Preconditions.CheckState(!file.Dir, StringTable.DecodeString(134818));
                if (localNo != null)
                {
                    AccountApi.ReplaceObject(localNo, file);
                }
                else
                {
                    AccountApi.AddObject(file);
                }
                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                {
                    IOUtils.DeleteFileQuietly(sigFileInfo.AbsolutePath);
                }
            }
        }

        /// <summary>
        /// Produces a temporary copy of the currently synced local file to serve as the base for
        /// delta patching in DownloadFile, or null when there is no usable base. That covers no
        /// record, a directory, a record flagged IsServerObjectDiffernt, a placeholder, a file
        /// IsFileSameAsDB rejects, a copy whose hash differs, or a missing or unreadable file. Any
        /// non-null result exists on disk and matches localNo's recorded hash.
        /// </summary>
        private string GetMirroredTempFileName(RenleniaObject localNo)
        {
            bool succeeded = false;
            string tempFile = null;
            try
            {
                if (localNo == null || localNo.Dir)
                {
                    return null;
                }
                if (localNo.IsServerObjectDiffernt)
                {
                    return null;
                }
                if (EvroTorPlaceholder.IsPlaceholder(localNo.NsPath.ToAbsolutePath()))
                {
                    return null;
                }
                using (FileStream source = File.OpenRead(localNo.NsPath.ToAbsolutePath()))
                {
                    // The name is reserved before the IsFileSameAsDB check, and the finally block
                    // deletes it on every failure path.
                    tempFile = UserDataPathHelper.GetNewTempFileName(source.Length);
                    if (!IsFileSameAsDB(localNo))
                    {
                        log.Debug(StringTable.DecodeString(134867));
                        return null;
                    }
                    using (FileStream target = File.Open(tempFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        IOUtils.StreamCopy(source, target);
                    }
                }
                // The copy, not the source, is hashed, so the returned base is known to match the
                // recorded hash even if the source changed while it was being copied.
                if (!VerifyFileHash(tempFile, localNo.SHA256HashBase64))
                {
                    log.Info(StringTable.DecodeString(135019));
                    return null;
                }
                log.DebugFormat(StringTable.DecodeString(135207), localNo.NsPath);
                succeeded = true;
                return tempFile;
            }
            catch (FileNotFoundException)
            {
                log.DebugFormat(StringTable.DecodeString(135266), localNo.NsPath);
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                log.DebugFormat(StringTable.DecodeString(135266), localNo.NsPath);
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                log.DebugFormat(StringTable.DecodeString(135383), localNo.NsPath);
                return null;
            }
            finally
            {
                if (!succeeded)
                {
                    IOUtils.DeleteFileQuietly(tempFile);
                }
            }
        }

        /// <summary>
        /// Parses the server's delta stream into temporary files. Each record is an 8-byte
        /// big-endian version, an 8-byte big-endian length, then that many bytes of delta. Versions
        /// must run consecutively from baseVersion + 1. Example: with baseVersion 5, records 6 then
        /// 7 are accepted, but a record 8 directly after 6 throws InvalidOperationException. The
        /// list is returned in application order.
        /// </summary>
        private List<string> ReadDeltaFiles(long baseVersion, Stream stream)
        {
            List<string> deltaFiles = new List<string>();
            long lastVersion = baseVersion;
            // One 8-byte buffer is reused for both header fields of every record.
            byte[] buffer = new byte[8];
            while (true)
            {
                int read = IOUtils.TryReadFully(stream, buffer);
                // Zero bytes at a record boundary is the normal end of the stream. A header cut
                // short at any point raises EndOfStreamException instead.
                if (read == 0)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(StringTable.DecodeString(135498) + deltaFiles.Count + StringTable.DecodeString(135531));
                    }
                    return deltaFiles;
                }
                if (read != buffer.Length)
                {
                    throw new EndOfStreamException(StringTable.DecodeString(135578));
                }
                long version = BinaryNumberUtils.BigEndianBytesToInt64(buffer);
                if (version != lastVersion + 1)
                {
                    throw new InvalidOperationException(StringTable.DecodeString(135661) + lastVersion + StringTable.DecodeString(135710) + version);
                }
                lastVersion = version;
                read = IOUtils.TryReadFully(stream, buffer);
                if (read != buffer.Length)
                {
                    throw new EndOfStreamException(StringTable.DecodeString(135771));
                }
                long length = BinaryNumberUtils.BigEndianBytesToInt64(buffer);
                if (log.IsDebugEnabled)
                {
                    log.Debug(StringTable.DecodeString(135852) + version + StringTable.DecodeString(135905) + length);
                }
                // The record's length is passed when requesting the temporary name.
                string deltaFile = UserDataPathHelper.GetNewTempFileName(length);
                bool succeeded = false;
                try
                {
                    using (FileStream target = File.Open(deltaFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        IOUtils.StreamCopy(stream, target, length);
                    }
                    succeeded = true;
                }
                finally
                {
                    // On success the file joins the list. If the copy fails, this file and every
                    // delta written so far are deleted before the exception propagates.
                    if (succeeded)
                    {
                        deltaFiles.Add(deltaFile);
                    }
                    else
                    {
                        IOUtils.DeleteFileQuietly(deltaFile);
                        foreach (string file in deltaFiles)
                        {
                            IOUtils.DeleteFileQuietly(file);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the deltas in order, each output becoming the base for the next. Example: base B
        /// with deltas d6, d7: B+d6 gives t1, then t1+d7 gives t2, t1 is deleted and t2 is
        /// returned. The caller's baseFile is never deleted here. With an empty list, baseFile
        /// itself is returned.
        /// </summary>
        private string ApplyDeltaFiles(string baseFile, List<string> deltaFiles)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(StringTable.DecodeString(135932) + deltaFiles.Count);
            }
            RdiffPatch patch = new RdiffPatch(false);
            bool succeeded = false;
            string lastOutput = null;
            try
            {
                foreach (string deltaFile in deltaFiles)
                {
                    string output = UserDataPathHelper.GetNewTempFileName();
                    patch.Apply(baseFile, deltaFile, output);
                    IOUtils.DeleteFileQuietly(lastOutput);
                    baseFile = lastOutput = output;
                }
                succeeded = true;
                return baseFile;
            }
            catch (Exception e)
            {
                // Any failure, including one from the patch library, becomes a FatalException. The
                // intermediate output left at that point is deleted in the finally block.
                throw new FatalException(StringTable.DecodeString(136072), e);
            }
            finally
            {
                if (!succeeded)
                {
                    IOUtils.DeleteFileQuietly(lastOutput);
                }
            }
        }

        /// <summary>
        /// LANSync下载算法
        /// </summary>
        private PendingObjectState FindPeerFile(
            DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo,
            NSPeer peer)
        {
            // Third reuse tier: fetches the file from a LAN peer. Phase one downloads it to a
            // temporary file and checks the byte count. Phase two verifies the hash, decides how
            // the content is recorded, and moves it into place with PatchFile. An attempt is made
            // only while the session's ShowNotifications is true, for a non-empty event, and with
            // a non-null peer.
            if (!SyncSession.GetInstance().ShowNotifications)
            {
                return new PendingObjectState();
            }
            if (downstreamEvent.Size == 0)
            {
                return new PendingObjectState();
            }
            if (peer == null)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Can't sync {0} from peer, no peer available.", downstreamEvent.RenleniaPath));
                }
                return new PendingObjectState();
            }

            // The peer container is taken from the sandbox context so peers with bad content can
            // be removed from it below.
            NSSandboxContext sandboxContext = SandboxRegistry.Instance.FindContext(downstreamEvent.RenleniaPath.Sandbox);
            NSPeerContainer peerContainer = sandboxContext.NSPeerContainer;

            string tempFile = null;
            bool ok = false;
            // fileResult is assigned only inside the try, and every catch returns, so it is
            // definitely assigned when phase two reads it.
            GetFileResult fileResult;
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Try to get file {0} from peer {1}", downstreamEvent.RenleniaPath, peer.LocalIP));
                }
                LANSyncClient client = new LANSyncClient(sandboxContext, peer);
                fileResult = client.GetFile(downstreamEvent);
                if (fileResult.ReturnCode != LANSyncHeader.MsgCode.GET_FILE_SUCCESS)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(string.Format("Try to get file from peer {0} failed, return msg {1}", peer, fileResult.ReturnCode));
                    }
                    return new PendingObjectState();
                }
                // The temporary file is created with CreateNew, and its name is requested with the
                // size the peer announced.
                tempFile = UserDataPathHelper.GetNewTempFileName(fileResult.Size);
                using (Stream tempFileStream = File.Open(tempFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    using (Stream peerStream = fileResult.Stream)
                    {
                        IOUtils.StreamCopy(peerStream, tempFileStream);

                        // A short or long transfer raises LANSyncPeerMisbehavingException, which
                        // the catch below handles like a network failure.
                        if (tempFileStream.Length != fileResult.Size)
                        {
                            throw new LANSyncPeerMisbehavingException(string.Format(
                                "Expected {0} bytes content, actually {1} bytes.",
                                fileResult.Size, tempFileStream.Length));
                        }
                    }
                }
                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Get file {0} from peer succeed", downstreamEvent.RenleniaPath));
                }
                ok = true;
            }
            catch (IOException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("FindPeerFile failed" + peer, e);
                }
                return new PendingObjectState();
            }
            catch (CryptographicException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("FindPeerFile failed" + peer, e);
                }
                return new PendingObjectState();
            }
            catch (SocketException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("FindPeerFile failed" + peer, e);
                }
                return new PendingObjectState();
            }
            catch (LANSyncPeerMisbehavingException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("FindPeerFile failed", e);
                }
                return new PendingObjectState();
            }
            finally
            {
                // Every unsuccessful exit from phase one marks the peer unavailable, including a
                // peer that answered with a return code other than GET_FILE_SUCCESS, since the
                // finally also runs on that early return.
                if (!ok)
                {
                    IOUtils.DeleteFileQuietly(tempFile);
                    peer.IsAvailable = false;
                }
            }

            // Phase two has its own success flag, which the finally uses to decide whether anchors
            // computed here are handed to MarkFileAsInUse.
            PendingObjectState subResult = new PendingObjectState();
            ok = false;
            try
            {
                DateTime? originLastAccessTime = GetLastAccessTimeQuietly(downstreamEvent.RenleniaPath);
                // The peer's announced hash and size are matched against the event first, then
                // against the event's ExAttr. A file matching neither is not used, and the peer is
                // dropped from the container.
                if (downstreamEvent.IsIdenticalFile(fileResult.Sha256HashBase64, fileResult.Size))
                {
                    // The downloaded bytes are rehashed. A mismatch with what the peer announced
                    // removes the peer and returns an empty result, so ProcessObject moves on to
                    // the next source.
                    if (!VerifyFileHash(tempFile, fileResult.Sha256HashBase64))
                    {
                        log.Info(string.Format("Peer file {0} is dirty, 2 downloaded then compared hashes differ.", downstreamEvent.RenleniaPath)
                            + StringTable.DecodeString(136821));
                        peerContainer.Remove(peer);
                        ok = true;
                        return subResult;
                    }
                    subResult.IsInitialSync = true;
                    subResult.ObjectPath = fileResult.Sha256HashBase64;
                    subResult.LastEventId = fileResult.Size;
                    // Only a file identical to the event gets anchors. The ExAttr branch below
                    // records the event's size and hash as LocalAttribute instead.
                    subResult.Queue = GetDownloadedSigFileInfo(tempFile, downstreamEvent);

                    PatchFile(downstreamEvent, localNo, tempFile, originLastAccessTime);
                }
                else if (downstreamEvent.IsSameFileAsExAttr(fileResult.Sha256HashBase64, fileResult.Size))
                {
                    if (!VerifyFileHash(tempFile, fileResult.Sha256HashBase64))
                    {
                        log.Info(string.Format("Peer file {0} is dirty, 2 downloaded then compared hashes differ.", downstreamEvent.RenleniaPath)
                            + StringTable.DecodeString(136821));
                        peerContainer.Remove(peer);
                        ok = true;
                        return subResult;
                    }
                    subResult.IsInitialSync = true;
                    subResult.ObjectPath = fileResult.Sha256HashBase64;
                    subResult.LastEventId = fileResult.Size;
                    subResult.LocalAttribute = new LocalNSExAttribute(
                        downstreamEvent.Size, downstreamEvent.SHA256HashBase64);

                    PatchFile(downstreamEvent, localNo, tempFile, originLastAccessTime);
                }
                else
                {
                    log.Warn(string.Format("Peer file {0} is dirty, 1 downloaded then compared hashes differ.", downstreamEvent)
                        + string.Format("Parameter local file hashed should be:{0} length:{1}", fileResult.Sha256HashBase64, fileResult.Size));
                    peerContainer.Remove(peer);
                }
                ok = true;
                return subResult;
            }
            finally
            {
                // The temporary file is always deleted here. After PatchFile succeeds it has
                // already been moved, so this only cleans up failed paths.
                IOUtils.DeleteFileQuietly(tempFile);
                if (!ok && subResult.Queue != null && subResult.Queue.IsFound())
                {
                    Crc32Calculator.MarkFileAsInUse(subResult.Queue.AbsolutePath);
                }
            }
        }

        /// <summary>
        /// Moves a prepared temporary file to the event's path. TryToDeleteOrRenameDiskItem runs
        /// first; a non-null path it returns is treated as the conflicting item. When the sandbox
        /// plugin can resolve content conflicts and that item is not a placeholder, the plugin's
        /// merged file is moved instead, and the conflicting item is deleted after the move. A
        /// plugin failure is logged and the unmerged file is moved.
        /// </summary>
        private void PatchFile(
            DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo,
            string tempFilePath,
            DateTime? originLastAccessTime)
        {
            RenleniaPath aFile = TryToDeleteOrRenameDiskItem(localNo, downstreamEvent.RenleniaPath);
            bool resolved = false;
            string resolvedFile = null;
            // Missing parent directories are created after the old item was dealt with and before
            // the move needs the folder.
            CreateParentDirIfNecessary(downstreamEvent.RenleniaPath);
            try
            {
                string localPath = downstreamEvent.RenleniaPath.ToAbsolutePath();
                if (aFile != null)
                {
                    NSSandboxContext context = SandboxRegistry.Instance.GetContextByPath(localPath);
                    // Comparing with true handles a null Plugin: the null-conditional yields null,
                    // which is not equal to true.
                    if (context.Plugin?.CanResolveConflictContent(downstreamEvent.RenleniaPath) == true)
                    {
                        if (!EvroTorPlaceholder.IsPlaceholder(aFile.ToAbsolutePath()))
                        {
                            try
                            {
                                // Both variables point at the merged file from here on. The
                                // original temporary file stays with the caller's cleanup, and the
                                // merged one is removed by the finally if the move fails.
                                resolvedFile = tempFilePath = context.Plugin.ResolveContentConflict(
                                    tempFilePath, aFile.ToAbsolutePath());
                                resolved = true;
                            }
                            catch (IOException e)
                            {
                                log.Info("Resolve plugin conflict failed:", e);
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                log.Info(StringTable.DecodeString(137103), e);
                            }
                        }
                    }
                }
                File.Move(tempFilePath, localPath);
                // The access time captured before replacement is restored on the new file. A null
                // time, or a failure to set it, is ignored.
                SetLastAccessTimeQuietly(downstreamEvent.RenleniaPath, originLastAccessTime);
                if (resolved)
                {
                    IOUtils.DeleteFileQuietly(aFile.ToAbsolutePath());
                }
            }
            finally
            {
                IOUtils.DeleteFileQuietly(resolvedFile);
            }
        }

        /// <summary>
        /// Returns the UTC last access time of the file at the path, or null when the file does not
        /// exist or reading fails. The failure is logged, not thrown.
        /// </summary>
        private static DateTime? GetLastAccessTimeQuietly(RenleniaPath localPath)
        {
            Preconditions.CheckNotNull(localPath);
            string absLocalPath = localPath.ToAbsolutePath();
            if (File.Exists(absLocalPath))
            {
                try
                {
                    return File.GetLastAccessTimeUtc(absLocalPath);
                }
                catch (Exception e)
                {
                    log.Info("GetLastAccessTimeQuietly failed:" + absLocalPath, e);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the UTC last access time only when a time was captured and the file exists. Errors
        /// are logged and swallowed, so restoring times never breaks a sync.
        /// </summary>
        private static void SetLastAccessTimeQuietly(RenleniaPath localPath, DateTime? time)
        {
            Preconditions.CheckNotNull(localPath);
            if (!time.HasValue)
            {
                return;
            }
            string absLocalPath = localPath.ToAbsolutePath();
            try
            {
                if (!File.Exists(absLocalPath))
                {
                    return;
                }
                File.SetLastAccessTimeUtc(absLocalPath, time.Value);

            }
            catch (Exception e)
            {
                log.Info("SetLastAccessTimeQuietly failed:" + absLocalPath, e);
            }
        }

        /// <summary>
        /// Throws SpaceNotEnoughException when the file would use all remaining space. Equality
        /// already fails: with 100 bytes available, a 100-byte file throws and a 99-byte file
        /// passes.
        /// </summary>
        public static void EnsureEnoughSpace(Int64 fileSize, string localPath)
        {
            long availablSpace = DirectoryUtils.GetAvailableSpace(localPath);
            if (fileSize >= availablSpace)
            {
                log.Warn(string.Format("Local disk {0} is full,{1} bytes left.", localPath, availablSpace));
                throw new SpaceNotEnoughException(localPath, fileSize);
            }
        }

        /// <exception cref="UnauthorizedAccessException"/>
        private static void CheckPathAccess(string localPath)
        {
            // Checks write permission before a download. Null or empty paths, network drives and
            // roots that DriveInfo rejects with ArgumentException are not checked. For an existing
            // file, the file's own rights are tested. Otherwise the nearest existing ancestor
            // directory is tested. Example: for C:\a\b\c.txt where only C:\a exists, C:\a is
            // checked. When no ancestor exists, nothing is checked.
            if (string.IsNullOrEmpty(localPath))
            {
                return;
            }
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(localPath));
                if (drive.DriveType == DriveType.Network)
                {
                    /**
                     * We always has access permissions on network path.
                     */
                    return;
                }
            }
            catch (ArgumentException)
            {
                return;
            }
            if (File.Exists(localPath))
            {
                if (!FileSystemAccessCheck.HasAccess(new FileInfo(localPath), FileSystemRights.Write))
                {
                    log.Warn("Has no access to file:" + localPath);
                    throw new FileSystemAccessDenyException(localPath, false);
                }
            }
            else
            {
                string parentDir = Path.GetDirectoryName(localPath);
                while (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
                {
                    parentDir = Path.GetDirectoryName(parentDir);
                }
                if (string.IsNullOrEmpty(parentDir))
                {
                    return;
                }
                if (!FileSystemAccessCheck.HasAccess(new DirectoryInfo(parentDir), FileSystemRights.Write))
                {
                    log.Warn("Has no access to Parent dir:" + parentDir);
                    throw new FileSystemAccessDenyException(localPath, true);
                }
            }
        }

        /// <summary>
        /// Computes signature anchors from a freshly downloaded file. Files of 65536 bytes or fewer
        /// get a not-found result. Read failures are rethrown as VirusDetectedException instead of
        /// IOException or UnauthorizedAccessException.
        /// </summary>
        private SigFileInfo GetDownloadedSigFileInfo(string filePath, DownstreamObjectCommand downstreamEvent)
        {
            long length = new FileInfo(filePath).Length;
            if (length <= 65536L)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(StringTable.DecodeString(137430) + downstreamEvent.RenleniaPath?.ToString()
                        + StringTable.DecodeString(137449) + length + StringTable.DecodeString(137472));
                }
                return SigFileInfo.CreateNotFound();
            }
            try
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    return Crc32Calculator.GetFileAnchorInfoFromStream(stream, downstreamEvent.RenleniaPath);
                }
            }
            catch (IOException)
            {
                throw new VirusDetectedException();
            }
            catch (UnauthorizedAccessException)
            {
                throw new VirusDetectedException();
            }
        }

        /// <summary>
        /// Maps the Base64 SHA-256 to a file name in the download cache: '+' becomes '-', '/'
        /// becomes '_' and '=' padding is dropped. Example: "ab+/c=" becomes "ab-_c". Equal content
        /// always maps to the same cache file, which lets DownloadFile resume a partial download on
        /// a later attempt. The cache directory is created when missing.
        /// </summary>
        public static string GetDownloadCachePath(DownstreamObjectCommand downstreamEvent)
        {
            string hash = downstreamEvent.SHA256HashBase64;
            StringBuilder fileName = new StringBuilder(hash.Length);
            foreach (char ch in hash)
            {
                switch (ch)
                {
                    case '+':
                        fileName.Append('-');
                        break;
                    case '/':
                        fileName.Append('_');
                        break;
                    case '=':
                        break;
                    default:
                        fileName.Append(ch);
                        break;
                }
            }
            if (!Directory.Exists(UserDataPathHelper.PATH_DLCACHE_DIR))
            {
                Directory.CreateDirectory(UserDataPathHelper.PATH_DLCACHE_DIR);
            }
            return Path.Combine(UserDataPathHelper.PATH_DLCACHE_DIR, fileName.ToString());
        }

        /// <summary>
        /// Wraps the server response through AccountApi.WrapResponseStream and counts the bytes
        /// read, which DownloadFile reports as transferred bytes.
        /// </summary>
        public static BytesCountStream CreateByteCountingStream(Stream stream)
        {
            return new BytesCountStream(AccountApi.WrapResponseStream(stream, false));
        }

        /// <summary>
        /// Downloads from the server and returns the path of the full content: the cache file, or
        /// the output of applying deltas to baseFile. ConnectionExceptions retry forever with a
        /// 10-second pause. Every other exception leaves the loop. Delta temporary files are
        /// deleted in the finally block however the method ends.
        /// </summary>
        private string DownloadFile(
            DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo,
            string baseFile,
            ref long transferedBytes)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(StringTable.DecodeString(137563) + downstreamEvent.RenleniaPath?.ToString());
            }
            string cachePath = GetDownloadCachePath(downstreamEvent);
            List<string> deltaFiles = null;
            int retries = 0;
            try
            {
                while (true)
                {
                    try
                    {
                        GetRange range = null;
                        // Deltas are requested only when a base copy exists.
                        // GetMirroredTempFileName returns a base only for a non-null localNo, so
                        // localNo.Version is available when deltas are read.
                        bool useDelta = baseFile != null;
                        long cachedLength = 0;
                        if (File.Exists(cachePath))
                        {
                            cachedLength = new FileInfo(cachePath).Length;
                            // A complete cache file is returned without contacting the server. A
                            // partial one turns the request into a range request and disables
                            // deltas, since appended bytes must be raw content.
                            if (cachedLength == downstreamEvent.Size)
                            {
                                log.InfoFormat(StringTable.DecodeString(137606), downstreamEvent);
                                return cachePath;
                            }
                            if (cachedLength > 0)
                            {
                                useDelta = false;
                                // A cache file longer than the event cannot be resumed. It is
                                // deleted and an IOException is thrown; that is not a
                                // ConnectionException, so it leaves the retry loop.
                                if (cachedLength > downstreamEvent.Size)
                                {
                                    IOUtils.DeleteFileQuietly(cachePath);
                                    throw new IOException(string.Format(StringTable.DecodeString(137738), cachedLength, downstreamEvent.Size));
                                }
                                range = new GetRange(cachedLength, downstreamEvent.Size);
                                log.InfoFormat(StringTable.DecodeString(137831), ++retries, range.Start);
                            }
                        }
                        bool smallerThan4G = true;
                        // The flag is false once the bytes still to fetch reach 4294967296 (4
                        // GiB). Example: a 5 GiB file with 2 GiB cached asks for 3 GiB, so the
                        // flag stays true.
                        if ((range != null ? range.End - range.Start : downstreamEvent.Size) >= 4294967296L)
                        {
                            smallerThan4G = false;
                        }
                        // Only the bytes still missing from the cache need free space.
                        EnsureEnoughSpace(downstreamEvent.Size - cachedLength, cachePath);
                        using (BytesCountStream stream = CreateByteCountingStream(AccountApi.DownloadObject(
                            downstreamEvent.RenleniaPath, localNo?.Version ?? 0L, downstreamEvent.Version,
                            ref useDelta, range, smallerThan4G)))
                        {
                            if (useDelta)
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug(StringTable.DecodeString(137914));
                                }
                                // Deltas are applied to baseFile, a temporary copy of the previous
                                // version, and the patched temporary file is returned.
                                // transferedBytes is not updated on this path.
                                deltaFiles = ReadDeltaFiles(localNo.Version, stream);
                                return ApplyDeltaFiles(baseFile, deltaFiles);
                            }
                            // Append mode continues after any bytes already cached. The remaining
                            // length is copied exactly, and a zero or negative length throws.
                            using (FileStream target = File.Open(cachePath, FileMode.Append, FileAccess.Write, FileShare.None))
                            {
                                long length = range == null ? downstreamEvent.Size : range.End - range.Start;
                                if (length <= 0)
                                {
                                    throw new InvalidOperationException(StringTable.DecodeString(3199) + length);
                                }
                                IOUtils.StreamCopy(stream, target, length);
                            }
                            transferedBytes = stream.BytesRead;
                            return cachePath;
                        }
                    }
                    catch (ConnectionException e)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(StringTable.DecodeString(137981), e);
                        }
                        System.Threading.Thread.Sleep(10000);
                    }
                }
            }
            finally
            {
                if (deltaFiles != null)
                {
                    foreach (string deltaFile in deltaFiles)
                    {
                        IOUtils.DeleteFileQuietly(deltaFile);
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that resolves a RenleniaPath to its absolute path before hashing.
        /// </summary>
        private bool VerifyFileHash(RenleniaPath localPath, string sha256HashBase64)
        {
            return VerifyFileHash(localPath.ToAbsolutePath(), sha256HashBase64);
        }

        /// <summary>
        /// Hashes the whole file and compares the Base64 digest with the expected value. An
        /// IOException or UnauthorizedAccessException while reading is rethrown as
        /// VirusDetectedException with the file path, so callers never see a plain read failure
        /// from here.
        /// </summary>
        public static bool VerifyFileHash(string filePath, string sha256HashBase64)
        {
            try
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    ContentHasher hasher = ContentHasher.Create(stream);
                    hasher.ProcessStream();
                    return sha256HashBase64.Equals(hasher.Digest.HashBase64);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new VirusDetectedException(StringTable.DecodeString(138022) + filePath, e);
            }
        }

        /// <summary>
        /// Handles zero-size events without any download. The existing item is moved aside or
        /// deleted, parents are created and an empty file is written. A conflicting non-placeholder
        /// item may be merged by the sandbox plugin, called with the conflicting item first and the
        /// new empty file second. An empty file has no anchors, so the result is always not found.
        /// </summary>
        private SigFileInfo DownloadFileAtLastRevision(
            DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo)
        {
            RenleniaPath aFile = TryToDeleteOrRenameDiskItem(localNo, downstreamEvent.RenleniaPath);
            CreateParentDirIfNecessary(downstreamEvent.RenleniaPath);
            string localPath = downstreamEvent.RenleniaPath.ToAbsolutePath();
            // File.Create makes or truncates the file. Closing the returned stream at once
            // releases the handle before the plugin or a move touches the file.
            File.Create(localPath).Close();
            if (aFile != null)
            {
                NSSandboxContext context = SandboxRegistry.Instance.GetContext(
                    downstreamEvent.RenleniaPath.Sandbox);
                if (context.Plugin?.CanResolveConflictContent(
                    downstreamEvent.RenleniaPath) == true)
                {
                    if (!EvroTorPlaceholder.IsPlaceholder(aFile.ToAbsolutePath()))
                    {
                        string resolvedFile = null;
                        try
                        {
                            // The merged result replaces the empty file, and the conflicting item
                            // is deleted only after that move. A failure is logged and leaves the
                            // empty file in place.
                            resolvedFile = context.Plugin.ResolveContentConflict(
                                aFile.ToAbsolutePath(), localPath);
                            IOUtils.DeleteFileQuietly(localPath);
                            File.Move(resolvedFile, localPath);
                            IOUtils.DeleteFileQuietly(aFile.ToAbsolutePath());
                        }
                        catch (IOException e)
                        {
                            log.Info("Resolve plugin conflict failed:", e);
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            log.Info("Resolve plugin conflict failed:", e);
                        }
                        finally
                        {
                            IOUtils.DeleteFileQuietly(resolvedFile);
                        }
                    }
                }
            }
            return SigFileInfo.CreateNotFound();
        }

        /// <summary>
        /// Server download route, used when no reuse tier succeeded. A copy of the current synced
        /// version is taken as a delta base, the old item is moved aside or deleted, and the
        /// content is downloaded. Its length and hash are checked, a conflict may be merged, and
        /// the result is moved into place. The returned anchors are not found for a hash mismatch
        /// and for files of 65536 bytes or fewer.
        /// </summary>
        private SigFileInfo SyncFileInternal(
            DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo,
            ref long transferedBytes)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("downloadFile: " + downstreamEvent.RenleniaPath?.ToString() + StringTable.DecodeString(138269));
            }
            if (downstreamEvent.Size == 0)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("空文件啊，直接创建：{0}", downstreamEvent.RenleniaPath);
                }
                return DownloadFileAtLastRevision(downstreamEvent, localNo);
            }

            string localPath = downstreamEvent.RenleniaPath.ToAbsolutePath();
            // Write access is checked before anything on disk is touched.
            CheckPathAccess(localPath);

            string localTempFileName = null;
            string mirrorTempFileName = null;
            SigFileInfo result = SigFileInfo.CreateNotFound();
            bool succeeded = false;
            try
            {
                DateTime? originLastAccessTime = GetLastAccessTimeQuietly(downstreamEvent.RenleniaPath);
                // The base copy must be taken before TryToDeleteOrRenameDiskItem, because that
                // call can remove or rename the file it is copied from.
                mirrorTempFileName = GetMirroredTempFileName(localNo);
                RenleniaPath aFile = TryToDeleteOrRenameDiskItem(localNo,
                    downstreamEvent.RenleniaPath);

                localTempFileName = DownloadFile(downstreamEvent,
                    localNo, mirrorTempFileName, ref transferedBytes);
                FileInfo tempFile = new FileInfo(localTempFileName);
                long ServerFileLength = tempFile.Length;

                // A wrong length is fatal for this event. It is raised as
                // UnauthorizedAccessException when VirusInfectionHelper flags the target path, and
                // as FatalException otherwise.
                if (ServerFileLength != downstreamEvent.Size)
                {
                    string message = string.Format("Downloaded a corrupted file, length={0} rather than {1}", ServerFileLength, downstreamEvent.Size);
                    log.Warn(message);
                    if (SolsaTec.Helpers.VirusInfectionHelper.PossiblyInfectedByVirus(localPath))
                    {
                        throw new System.UnauthorizedAccessException(message);
                    }
                    throw new FatalException(message);
                }
                // A hash mismatch is logged and only drops the anchors; the downloaded file is
                // still moved into place below.
                if (!VerifyFileHash(localTempFileName, downstreamEvent.SHA256HashBase64))
                {
                    log.Error(StringTable.DecodeString(138510));
                    result = SigFileInfo.CreateNotFound();
                }
                else
                {
                    result = GetDownloadedSigFileInfo(localTempFileName, downstreamEvent);
                }

                if (log.IsDebugEnabled)
                {
                    log.Debug("conflict type: " + downstreamEvent.RenleniaPath?.ToString());
                }

                CreateParentDirIfNecessary(downstreamEvent.RenleniaPath);
                bool resolved = false;
                if (aFile != null)
                {
                    NSSandboxContext context = SandboxRegistry.Instance.GetContext(
                        downstreamEvent.RenleniaPath.Sandbox);
                    if (context.Plugin?.CanResolveConflictContent(
                        downstreamEvent.RenleniaPath) == true)
                    {
                        if (!EvroTorPlaceholder.IsPlaceholder(aFile.ToAbsolutePath()))
                        {
                            try
                            {
                                string downloadedFile = localTempFileName;
                                // The merged output replaces the downloaded file as the file to
                                // move, and the downloaded file is deleted at once. The
                                // conflicting item is deleted only after the move succeeds.
                                localTempFileName = context.Plugin.ResolveContentConflict(
                                    downloadedFile, aFile.ToAbsolutePath());
                                IOUtils.DeleteFileQuietly(downloadedFile);
                                resolved = true;
                            }
                            catch (IOException e)
                            {
                                log.Info("Resolve plugin conflict failed:", e);
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                log.Info("Resolve plugin conflict failed:", e);
                            }
                        }
                    }
                }
                File.Move(localTempFileName, downstreamEvent.RenleniaPath.ToAbsolutePath());

                SetLastAccessTimeQuietly(downstreamEvent.RenleniaPath, originLastAccessTime);
                if (resolved)
                {
                    IOUtils.DeleteFileQuietly(aFile.ToAbsolutePath());
                }
                succeeded = true;
                return result;
            }
            finally
            {
                // localTempFileName is gone after a successful move, whether it was the cache file
                // or a patched temporary file, so this delete matters only on failure. The mirror
                // base copy is always removed.
                IOUtils.DeleteFileQuietly(localTempFileName);
                IOUtils.DeleteFileQuietly(mirrorTempFileName);

                if (!succeeded)
                {
                    // When the move fails after anchors were computed, their path is handed to
                    // MarkFileAsInUse.
                    if (result.IsFound())
                    {
                        Crc32Calculator.MarkFileAsInUse(result.AbsolutePath);
                    }
                }
            }
        }

        /// <summary>
        /// Creates every missing ancestor of the path, outermost first. The walk stops at the first
        /// existing ancestor or at the root. Example: for /a/b/c/f.txt where only /a exists, the
        /// list is [c, b], and b is created before c. Each directory gets
        /// TryToDeleteOrRenameDiskItem with no record, then origin-time and pin processing, then a
        /// 50 ms pause.
        /// </summary>
        private void CreateParentDirIfNecessary(RenleniaPath localPath)
        {
            List<RenleniaPath> parents = new List<RenleniaPath>();
            RenleniaPath current = localPath;
            while (!current.IsRoot)
            {
                RenleniaPath parent = current.GetParent();
                if (Directory.Exists(parent.ToAbsolutePath()))
                {
                    break;
                }
                parents.Add(parent);
                current = parent;
            }

            for(int i = parents.Count - 1; i >= 0; i--)
            {
                RenleniaPath dir = parents[i];
                // Existence is rechecked here because the directory may have appeared since the
                // walk.
                if (!Directory.Exists(dir.ToAbsolutePath()))
                {
                    TryToDeleteOrRenameDiskItem(null, dir);
                    CreateDirectory(dir);
                    ProcessDirectory(dir);
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Directory post-processing: the origin-time data goes first, then the pin attribute.
        /// </summary>
        private static void ProcessDirectory(RenleniaPath path)
        {
            ProcessDirectoryOriginTime(path);
            ProcessDirectoryAttr(path);
        }

        private static void ProcessDirectoryOriginTime(RenleniaPath path)
        {
            OriginalDirAdsHelper.SetOriginDir(path);
        }

        /// <summary>
        /// Leaves a directory's existing pin data alone. Otherwise sets the pin flag, inheriting
        /// true when the parent's data is pinned. A root path has no parent and gets false.
        /// </summary>
        private static void ProcessDirectoryAttr(RenleniaPath path)
        {

            if (ItemPinHelper.IsPinAdsExists(path))
            {
                return;
            }

            bool fromParent = ! path.IsRoot && ItemPinHelper.IsDataPinned(path.GetParent());
            bool succ = ItemPinHelper.SetPinFlag(path.ToAbsolutePath(), fromParent);
        }

        /// <summary>
        /// Creates the directory only when it is missing, after moving aside or deleting any item
        /// at that path and creating its parents. ProcessDirectory runs whether or not it was
        /// created.
        /// </summary>
        private void ProcessCreatedDirectory(DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo)
        {
            RenleniaPath aFile = downstreamEvent.RenleniaPath;
            if (!Directory.Exists(aFile.ToAbsolutePath()))
            {
                // delete and create new directory
                RenleniaPath resolvedFile = TryToDeleteOrRenameDiskItem(localNo, aFile);
                CreateParentDirIfNecessary(aFile);
                CreateDirectory(aFile);
            }
            // idempotent operation
            ProcessDirectory(aFile);
        }

        private void CreateDirectory(RenleniaPath path)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Create directory :" + path);
            }
            Directory.CreateDirectory(path.ToAbsolutePath());
        }

        /// <summary>
        /// Copies the server's modification time onto the local file, converting Unix epoch seconds
        /// to local time. A missing ExAttr or a time of zero or less is skipped, and failures are
        /// logged, not thrown.
        /// </summary>
        private void SetUpdatedFileAttr(RenleniaPath path, ExAttribute attr)
        {
            string filePath = path.ToAbsolutePath();
            if (attr == null || attr.ModifiedTimeInSeconds <= 0)
            {
                return;
            }
            try
            {
                File.SetLastWriteTime(filePath, DateTimeUtils.UnixEpochSecondsToLocalTime(attr.ModifiedTimeInSeconds));
            }
            catch (Exception e)
            {
                log.Info("SetUpdatedFileAttr to local file failed", e);
            }
        }

        /// <summary>
        /// Returns true when the placeholder route was taken. If the old item was moved aside, is
        /// not a placeholder, and the plugin can resolve content conflicts, it is moved back to the
        /// target path and false is returned. ProcessObject then treats the file like any other
        /// non-placeholder file.
        /// </summary>
        private bool ProcessCreatedFile(DownstreamObjectCommand downstreamEvent,
            RenleniaObject localNo)
        {
            RenleniaPath aFile = TryToDeleteOrRenameDiskItem(localNo, downstreamEvent.RenleniaPath);
            if (aFile != null)
            {
                if (!EvroTorPlaceholder.IsPlaceholder(aFile.ToAbsolutePath()))
                {
                    if (SandboxRegistry.Instance.GetContextByPath(
                        downstreamEvent.RenleniaPath.ToAbsolutePath()).Plugin.CanResolveConflictContent(
                        downstreamEvent.RenleniaPath))
                    {
                        File.Move(aFile.ToAbsolutePath(), downstreamEvent.RenleniaPath.ToAbsolutePath());
                        return false;
                    }
                }
            }
            CreateParentDirIfNecessary(downstreamEvent.RenleniaPath);
            bool result = PlaceholderCreateTask.Create(downstreamEvent);
            return true;
        }

        /// <summary>
        /// Entry point for one downstream event. Files either become placeholders or are obtained
        /// through the reuse tiers or a server download, and then a database record is stored.
        /// Directories are created and recorded. Other object types are ignored. persistLockContext
        /// only controls whether the finished file is reported to the sync status.
        /// </summary>
        public void ProcessObject(DownstreamObjectCommand downstreamEvent,
                RenleniaObject localNo, bool persistLockContext = true)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Process downstream evnet" + downstreamEvent);
            }
            ObjectType type = downstreamEvent.ObjectType;
            switch (type)
            {
                case ObjectType.FILE:
                    PendingObjectState fResult = null;
                    bool found = false;
                    long transferedBytes = 0;
                    SigFileInfo sigFileInfo;
                    string sha256HashBase64;
                    long size;
                    LocalNSExAttribute localExAttribute;
                    string absPath = downstreamEvent.RenleniaPath.ToAbsolutePath();
                    bool underMirror = MirrorHelper.IsPathInMirror(absPath);
                    bool pinData = ItemPinHelper.IsDataPinned(downstreamEvent.RenleniaPath);
                    bool pinAds = pinData && ItemPinHelper.IsPinAdsExists(downstreamEvent.RenleniaPath);
                    bool localExist = File.Exists(absPath);
                    // An existing file that is already a placeholder under a mirror path goes
                    // through the placeholder route again rather than a download.
                    bool needCreatePlaceholder = localExist && underMirror && EvroTorPlaceholder.IsPlaceholder(absPath);
                    bool placeholderCreated = false;
                    // Example: a file under a mirror path that is not pinned and absent locally
                    // takes the placeholder route. A pinned file, or a non-placeholder file
                    // already present, is fetched with content.
                    if (underMirror && !pinData && (!localExist || needCreatePlaceholder))
                    {
                        placeholderCreated = ProcessCreatedFile(downstreamEvent, localNo);
                    }
                    if (placeholderCreated)
                    {
                        // A placeholder has no local content, so hash and size come from the event
                        // and no signature file is recorded.
                        size = downstreamEvent.Size;
                        sha256HashBase64 = downstreamEvent.SHA256HashBase64;
                        localExAttribute = null;
                        sigFileInfo = SigFileInfo.CreateNotFound();
                    }
                    else
                    {
                        // Free space for the full size is checked before any tier runs, even tiers
                        // that end up copying nothing.
                        EnsureEnoughSpace(downstreamEvent.Size, absPath);
                        var peerContainer = SandboxRegistry.Instance.FindContext(
                            downstreamEvent.RenleniaPath.Sandbox).NSPeerContainer;
                        // Two candidate peers are used: the machine that produced the event, and
                        // the most up-to-date synced peer for its event ID. When both are the same
                        // peer, ignoring state, the second is cleared. FindPeerFile returns an
                        // empty result at once for a null peer, so no peer is tried twice.
                        NSPeer currentRevPeer = peerContainer.Get(downstreamEvent.SrcMachineName);
                        NSPeer currentClocPeer = peerContainer.GetMostUpToDateSyncedPeer(downstreamEvent.EventID);

                        if (currentRevPeer != null && currentClocPeer != null)
                        {
                            if (currentRevPeer.EqualWithoutState(currentClocPeer))
                            {
                                currentClocPeer = null;
                            }
                        }

                        // The tiers run in order, and short-circuiting stops at the first result
                        // with IsInitialSync set. fResult holds the last result tried, which the
                        // fingerprint step below reads.
                        if ((fResult = FindLocalFile(downstreamEvent, localNo)).IsInitialSync
                            || (fResult = FindLocalSameFile(downstreamEvent, localNo)).IsInitialSync
                            || (fResult = FindPeerFile(downstreamEvent, localNo, currentRevPeer)).IsInitialSync
                            || (fResult = FindPeerFile(downstreamEvent, localNo, currentClocPeer)).IsInitialSync
                            )
                        {
                            // The result fields map onto the record: Queue holds the anchors,
                            // ObjectPath the hash, LastEventId the size.
                            sigFileInfo = fResult.Queue;
                            sha256HashBase64 = fResult.ObjectPath;
                            size = fResult.LastEventId;
                            localExAttribute = fResult.LocalAttribute;
                            found = true;
                        }
                        else
                        {
                            // Nothing could be reused, so the content comes from the server.
                            // transferedBytes is updated only by a non-delta download.
                            sigFileInfo = SyncFileInternal(downstreamEvent, localNo, ref transferedBytes);
                            sha256HashBase64 = downstreamEvent.SHA256HashBase64;
                            size = downstreamEvent.Size;
                            localExAttribute = null;
                        }
                    }
                    // When pin data already existed, the pin flag is set again on the file now at
                    // the path.
                    if (pinAds)
                    {
                        bool pinRes = ItemPinHelper.SetPinFlag(absPath, true);
                    }
                    FileFingerprint fingerprint;
                    // A fingerprint accepted by FindLocalFile is used as it is, and the server
                    // time is not applied. Otherwise the ExAttr modification time is written
                    // first, so the fingerprint read from disk afterwards includes it.
                    if (fResult?.Fingerprint != null && fResult.IsInitialSync)
                    {
                        fingerprint = fResult.Fingerprint;
                    }
                    else
                    {
                        SetUpdatedFileAttr(downstreamEvent.RenleniaPath, downstreamEvent.ExAttr);
                        fingerprint = new FileFingerprint(absPath);
                    }

                    // Placeholder status is read after processing, since either route can leave a
                    // placeholder at the path.
                    bool isPHEnd = EvroTorPlaceholder.IsPlaceholder(absPath);

                    bool isNormalEnd = underMirror && !isPHEnd && !pinData;
                    // A placeholder's record uses the event's size, and a real file uses the size
                    // measured by its fingerprint. UseCacheSpace is set only for a
                    // non-placeholder, unpinned file under a mirror path.
                    long sizeAccou = isPHEnd ? downstreamEvent.Size : fingerprint.Size;
                    var build = RenleniaObject.Builder.FileBuilder(downstreamEvent.RenleniaPath,
                        fingerprint.LastWriteTimeUTCTicks,
                        fingerprint.CreateTimeUTCTicks,
                        sizeAccou,
                        downstreamEvent.Version,
                        sha256HashBase64)
                        .LocalExAttr(localExAttribute)
                        .IsImage(downstreamEvent.IsImage)
                        .ThumbnailId(downstreamEvent.TblId)
                        .UseCacheSpace(isNormalEnd);
                    // Stores the record with its signature-file information. If storing fails, the
                    // signature file is deleted.
                    PopulateSigFile(build, sigFileInfo, localNo);
                    if (persistLockContext)
                    {
                        // found is true only when a reuse tier supplied the content, so a server
                        // download or placeholder reports false along with the bytes actually
                        // transferred.
                        SyncSession.GetInstance().SyncStatus.ReportFileDone(downstreamEvent.RenleniaPath, size, found, transferedBytes);
                    }
                    break;
                case ObjectType.DIRECTORY:
                    // The directory is made on disk first, then a directory record at the event's
                    // version is stored.
                    ProcessCreatedDirectory(downstreamEvent, localNo);
                    RenleniaObject dir = RenleniaObject.Builder.DirectoryBuilder(
                        downstreamEvent.RenleniaPath, downstreamEvent.Version).Build();
                    PopulateCollection(dir, localNo);
                    break;
                default:
                    break;
            }
        }
    }
}
