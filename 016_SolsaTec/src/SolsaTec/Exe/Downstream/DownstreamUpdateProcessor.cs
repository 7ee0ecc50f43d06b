using Renlenia.Common.Exceptions;
using SolsaTec.Commands;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Security.Cryptography;

using log4net;

using SolsaTec.Context;
using SolsaTec.DAO;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Helpers;
using SolsaTec.Exe;
using SolsaTec.LANSync;
using SolsaTec.LANSync.Client;
using SolsaTec.Disk;
using SyvoNor.Utils;

namespace SolsaTec.Exe.Downstream
{
    /// <summary>
    /// Process DownstreamCommand and return the sha256HashBase64 and size of the object
    /// </summary>
    class DownstreamUpdateProcessor : DownstreamProcessor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DownstreamUpdateProcessor));

        private const int MAX_DOWNLOAD_RETRY = 5;


        private bool IsOnDiskFileEmpty(DownstreamObjectCommand command)
        {
            string l = command.RenleniaPath.ToAbsolutePath();
            if (File.Exists(l))
            {
                FileInfo f = new FileInfo(l);
                if (f.Length == 0)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("The ondisk file {0} is empty, either.  We don't need to report it as conflict", command.RenleniaPath);
                    }
                    return true;
                }
            }
            return false;
        }

        private RdiffSigInfo CopySignature(RenleniaObject sameObject, RenleniaPath path)
        {
            if (sameObject.SigFileCRC32 != -1 && sameObject.SigFileAbsolutePath != null)
            {
                try
                {
                    string sigFileAbsolutePath = RdiffHelper.CopySignature(sameObject.SigFileAbsolutePath, path);
                    return new RdiffSigInfo(sigFileAbsolutePath, sameObject.SigFileCRC32);
                }
                catch (Exception e)
                {
                    log.Warn("Can't copy  the same signature file " + sameObject.SigFileAbsolutePath + " because of ", e);
                }
            }
            return RdiffSigInfo.Init();
        }

        // Check if the local file matches the command, this is possible if the networking is broken while saving db.
        // It checks the size and hash if necessary, anyway
        private CopyResult IsOnDiskFileSameAsCommand(DownstreamObjectCommand command, RenleniaObject oldObject)
        {
            CopyResult result = new CopyResult();
            string localPath = command.RenleniaPath.ToAbsolutePath();
            ExAttribute attr = command.ExAttr;

            try
            {
                // A zero-size command and an empty local file count as a match without opening the
                // file or consulting the DB.
                if (command.Size == 0 && IsOnDiskFileEmpty(command))
                {
                    result.isLocalFileOK = true;
                    result.sha256HashBase64 = command.SHA256HashBase64;
                    result.size = command.Size;
                    return result;
                }

                if (!File.Exists(localPath))
                {
                    return result;
                }

                // if it is in db, and ondisk file is not changed(size or mdate)
                if (oldObject != null && IsFileSameAsDB(oldObject))
                {
                    // if the local file is not the same as the command (no matter the local file is changed or the remote file is changed)
                    // just return false
                    if(!command.IsSameFile(oldObject))
                    {
                        return result;
                    }

                    
                    result.isLocalFileOK = true;
                    result.sha256HashBase64 = oldObject.SHA256HashBase64;
                    result.size = oldObject.Size;

                    // If the file is not changed, we copy the signature as well
                    if (command.IsIdenticalFile(oldObject))
                    {
                        result.sigInfo = CopySignature(oldObject, command.RenleniaPath);

                    }
                    else
                    {
                        // The file is not changed locally, but the version on the server is newer
                        log.Debug("The local object is the same as extended attribute, so we do not copy the signature");
                        result.localExAttr = new LocalNSExAttribute(command.Size, command.SHA256HashBase64);
                    }
                    return result;

                }

                // it is not in the db, or modified
                FileInfo info = new FileInfo(localPath);
                long size = info.Length;

                // We assume in most cases our db records the correct hash of ondisk file.
                // So if file size or lastmodifiedtime is different then our record, we compare
                // the hash of on disk file with the command. If they are the same we just escape
                // the unnecessary copy/download.
                // Otherwise we just download the command file.
                // However, there is one case we cannot detect conflict, which is that the file is both
                // modified locally and on the server AND the ondisk file local & remote are the same.
                // We just treat it as if the command is updated from server.
                if ((size == command.Size || (attr != null && attr.IsOrigObjectSet && attr.OrigSize == size)))
                {
                    // With no extended attribute, date is DateTime.MinValue. It never equals a
                    // real LastWriteTime, so only the hash comparison can succeed.
                    DateTime date = command.ExAttr != null ? BasicUtils.FromJavaUtcTimeToLocalTime(command.ExAttr.ModifiedTimeInSeconds * 1000) : DateTime.MinValue;
                    using (FileStream fs = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        BlockListCalculator calc = BlockListCalculator.GetCalculator(fs);
                        calc.Calculate();
                        BlockListName name = calc.BlockListName;

                        if (size == command.Size)
                        {
                            //Following is said in the developers guide: For some weird reason the .NET libraries round NTFS and NFS file system hashes up or
                            //down to 2 seconds.  Then to further mess with us, they store the dates in the file system as universal time while
                            //at the same time telling us we are dealing with local time, so the dates must be converted to universal time before being compared

                            // StackOverflow:             
                            //AFAIK 2 second resolution is correct for the NTFS file system.
                            //This has more or less to do with the bit-layout of the time-fields within the directory-entries.
                            //
                            //Microsoft Reference: http://msdn.microsoft.com/en-us/library/ms724290.aspx
                            //
                            //I quote:
                            //
                            //"MS-DOS and Windows (both floppy and hard disk-based) use a 2-second resolution for times on
                            //a file. The MS-DOS format does not offer any millisecond field, so even though NTFS file times
                            //are counted in the same way as Windows NT, Windows 2000, Windows XP, and so on, the
                            //resolution is 2 seconds."            
                            
                            if (date.Equals(info.LastWriteTime) || command.SHA256HashBase64.Equals(name.SHA256HashBase64))
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.DebugFormat("file {0} has same mtime or hash as downstream command . Don't report it as conflict ", command.RenleniaPath);
                                }
                                result.isLocalFileOK = true;
                                result.size = size;
                                result.sha256HashBase64 = name.SHA256HashBase64;

                                // The block-list calculation consumed the stream, so it is rewound
                                // before the signature is built from the same handle.
                                fs.Seek(0, SeekOrigin.Begin);
                                // the file is so small that does not need signature
                                if (size > 65536)
                                {
                                    result.sigInfo = RdiffHelper.BuildRdiffSignature(fs, command.RenleniaPath);
                                }
                                return result;
                            }
                        }
                        // This is reached when the command check failed or the size differed. A
                        // match against the original object is recorded through localExAttr rather
                        // than treated as identical to the server version, so no signature is
                        // built.
                        if (attr != null && attr.IsOrigObjectSet && size == attr.OrigSize)
                        {

                            if (date.Equals(info.LastWriteTime) || attr.OrigSHA256HashBase64.Equals(name.SHA256HashBase64))
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.DebugFormat("file {0} has same mtime or hash as extended attribute of downstream command. Don't report it as conflict ", command.RenleniaPath);
                                }
                                result.isLocalFileOK = true;
                                result.size = size;
                                result.sha256HashBase64 = name.SHA256HashBase64;

                                log.Debug("The local object is the same as extended attribute, so we do not build the signature");
                                // localExAttr stores the command's size and hash, while
                                // result.sha256HashBase64 holds the hash of the content actually
                                // on disk.
                                result.localExAttr = new LocalNSExAttribute(command.Size, command.SHA256HashBase64);
                            }
                        }
                    }


                }
            }
            catch (IOException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Can't read the information of on-disk file because of " + e);
                }
            }
            return result;

        }

        private List<RenleniaObject> GetSameRenleniaObjects(string sha256HashBase64, long size, RenleniaPath ondiskPath)
        {
            List<RenleniaObject> resultList = new List<RenleniaObject>();

            foreach (NSSandboxContext context in NSSandboxContainer.Instance.ContextOrderByLocalPath)
            {
                List<RenleniaObject> objList = RenleniaObjectDAO.GetSameRenleniaObjects(context.Name, sha256HashBase64, size);
                foreach (RenleniaObject obj in objList)
                {
                    // The target path itself is excluded, so the file being replaced is never used
                    // as its own copy source.
                    if (!obj.Path.Equals(ondiskPath))
                    {
                        resultList.Add(obj);
                    }
                }
            }
            return resultList;
        }

        private CopyResult CopyFromLocalFile(DownstreamObjectCommand command, RenleniaObject oldObject)
        {
            CopyResult result = new CopyResult();
            if (command.Size == 0)
            {
                return result;
            }
            bool comparingWithExAttr = false;
            List<RenleniaObject> objList = GetSameRenleniaObjects(command.SHA256HashBase64, command.Size, command.RenleniaPath);
            // The extended attribute's original hash is searched only when no object matches the
            // command's own hash. comparingWithExAttr records which of the two hashes the match
            // came from.
            if (objList.Count == 0 && command.ExAttr != null && command.ExAttr.IsOrigObjectSet)
            {
                objList = GetSameRenleniaObjects(command.ExAttr.OrigSHA256HashBase64, command.ExAttr.OrigSize, command.RenleniaPath);
                comparingWithExAttr = true;
            }

            if (objList.Count == 0)
            {
                return result;
            }

            foreach (RenleniaObject obj in objList)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Renlenia object " + obj.Path + " has the same hash " + (comparingWithExAttr ? " with the extended attribute" : ""));
                }

                // Failing to open a candidate, whether it is missing, denied or locked, skips just
                // that candidate and moves on to the next one.
                FileStream fs = null;
                try
                {
                    fs = new FileStream(obj.Path.ToAbsolutePath(), FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (FileNotFoundException)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("File in " + obj.Path + " is not existed");
                    }
                    continue;
                }
                catch (DirectoryNotFoundException)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("File in " + obj.Path + " is not existed");
                    }
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("File in " + obj.Path + " is not existed");
                    }
                    continue;
                }
                catch (IOException)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("File in " + obj.Path + " is opened by others");
                    }
                    continue;
                }


                using (fs)
                {
                    // check if size and last modified date are equal to db record.
                    if (IsFileSameAsDB(obj))
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Copy from " + obj.Path + " to " + command.RenleniaPath);
                        }

                        // at this point, fs is not valid any more
                        MoveFileToDest(command, oldObject, fs);

                        result.isLocalFileOK = true;
                        result.size = obj.Size;
                        result.sha256HashBase64 = obj.SHA256HashBase64;

                        if (!comparingWithExAttr)
                        {
                            // The hash is recomputed on the destination, and the source's
                            // signature is copied only if the destination matches the command's
                            // hash.
                            if (HashEquals(command.RenleniaPath, command.SHA256HashBase64))
                            {
                                result.sigInfo = CopySignature(obj, command.RenleniaPath);
                            }
                        }
                        else
                        {
                            // We don't know whether the local file system's version the same as the server
                            log.Debug("The object is the same with the extended attribute, so we do not copy signature");
                            result.localExAttr = new LocalNSExAttribute(command.Size, command.SHA256HashBase64);
                        }

                        return result;
                    }
                }
            }

            return result;
        }

        // Save the (usually directory) object to local db, so we don't need to ask PROPFIND repeatedly
        private void SaveDirObject(RenleniaObject newObject, RenleniaObject oldObject)
        {
            // Directory records never carry a signature, so both fields must be left empty.
            Preconditions.CheckArgument(newObject.Dir, "The new object is not directory");
            Preconditions.CheckArgument(newObject.SigFileAbsolutePath == null && newObject.SigFileCRC32 == -1, "The new object has valid sig file path or crc32");

            if (oldObject != null)
            {
                RenleniaRequestHelper.ReplaceDBRecord(oldObject, newObject);
            }
            else
            {
                RenleniaRequestHelper.InsertToLocalDB(newObject);
            }
        }

        private void SaveFileObject(RenleniaObject.Builder nb, RdiffSigInfo info, RenleniaObject oldObject)
        {
            bool success = false;
            try
            {
                // The signature is attached to the builder before Build, so the stored record and
                // the signature file are saved together.
                nb.SigFilePath(info.SigFileAbsolutePath);
                nb.SigFileCRC32(info.SigFileCRC32);
                RenleniaObject newObject = nb.Build();
                Preconditions.CheckState(!newObject.Dir, "New object is not a file");

                if (oldObject != null)
                {
                    RenleniaRequestHelper.ReplaceDBRecord(oldObject, newObject);
                }
                else
                {
                    // If the file is not in db, it does not appear in oldTuple directory
                    RenleniaRequestHelper.InsertToLocalDB(newObject);
                }

                success = true;

            }
            finally
            {
                if (!success)
                {
                    IOUtils.DeleteFileQuietly(info.SigFileAbsolutePath);
                }
            }
        }

        private string CaptureBasisVersion(RenleniaObject oldObject)
        {
            // We don't need to guarantee concurrency
            bool success = false;
            string result = null;

            try
            {
                // Delta patches need a single-file basis. Absent objects and directories have
                // none, so a full download is used instead.
                if (oldObject == null || oldObject.Dir)
                {
                    return null;
                }

                // if the file is one of the ondisk system conflict, do not capture file signature,
                // its diff is of no use
                if (oldObject.IsServerObjectDiffernt)
                {
                    return null;
                }

                result = null;

                using (FileStream basisFileStream = new FileStream(oldObject.Path.ToAbsolutePath(), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The temp name is chosen before the DB check so that the finally block can
                    // always delete whatever was reserved.
                    result = DirectoryUtils.GetNewTempFileName(basisFileStream.Length);

                    // This check runs with the basis file already open for reading, so the copy
                    // made next comes from the same open handle.
                    if (!IsFileSameAsDB(oldObject))
                    {
                        log.Debug("The basis version on local file  system is not the same as the record in DB");
                        return null;
                    }

                    using (FileStream tmpFileStream = new FileStream(result, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        IOUtils.StreamCopy(basisFileStream, tmpFileStream);
                    }
                }

                // The copy is hashed instead of the live file, so the basis used for patching is
                // the exact content whose hash is in the DB.
                if (!HashEquals(result, oldObject.SHA256HashBase64))
                {
                    log.Info("The hash signature does not match the object in database, so do not capture the basis version");
                    return null;
                }

                log.DebugFormat("Copy the basis version of {0}", oldObject.Path);
                success = true;
                return result;
            }
            catch (FileNotFoundException)
            {
                // We have checked, but we still needs to deal with this exception
                log.DebugFormat("Can't capture the basis version because {0} does not exist", oldObject.Path);
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                // We have checked, but we still needs to deal with this exception
                log.DebugFormat("Can't capture the basis version because {0} does not exist", oldObject.Path);
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                log.DebugFormat("Can't capture the basis version because {0} is not a file", oldObject.Path);
                return null;
            }
            catch (IOException e)
            {
                // It's not normal
                throw e;
            }
            finally
            {
                if (!success)
                {
                    IOUtils.DeleteFileQuietly(result);
                }
            }
        }

        // Parse a bunch delta objects and store them into temp files.  
        // The delta objects should be applied to request.BasisVersion ordered by version from small to large
        // Return: list of temp file paths, should be deleted after applying patch
        private List<string> ParseDeltaObjects(long basisVersion, Stream inputStream)
        {
            List<string> tmpList = new List<string>();
            long previousObjectVersion = basisVersion;
            while (true)
            {
                // Each delta record is an 8-byte big-endian version, an 8-byte big-endian length,
                // and then that many bytes of payload.
                byte[] buf = new byte[8];

                int l = IOUtils.TryReadFully(inputStream, buf);

                // If there is no more object, return
                if (l == 0)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Server gives us " + tmpList.Count + " delta objects to apply");
                    }
                    return tmpList;
                }
                else if (l != buf.Length)
                {
                    throw new EndOfStreamException("The stream is closed when we read version");
                }

                // Else parse version and length                
                long version = BinaryNumberUtils.BigEndianBytesToInt64(buf);

                // Versions must run without gaps starting from basisVersion + 1. For example, with
                // a basis of 7, the deltas must be 8, 9, 10 and so on, because each patch applies
                // on top of the previous one.
                if (version != (previousObjectVersion + 1))
                {
                    throw new InvalidOperationException("The previous version is " + previousObjectVersion + " while the current version is " + version);
                }

                previousObjectVersion = version;

                l = IOUtils.TryReadFully(inputStream, buf);

                if (l != buf.Length)
                {
                    throw new EndOfStreamException("The stream is closed when we read length");
                }

                long objLength = BinaryNumberUtils.BigEndianBytesToInt64(buf);

                if (log.IsDebugEnabled)
                {
                    log.Debug("Read delta object version " + version + " with length " + objLength);
                }

                string tmpPath = DirectoryUtils.GetNewTempFileName(objLength);

                bool success = false;
                try
                {
                    // NOTE: If the stream is closed, an exception is thrown
                    using (Stream fout = new FileStream(tmpPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        IOUtils.StreamCopy(inputStream, fout, objLength);
                    }

                    success = true;
                }
                finally
                {
                    if (success)
                    {
                        tmpList.Add(tmpPath);
                    }
                    else
                    {
                        // If an exception is thrown, we delete tmp files
                        IOUtils.DeleteFileQuietly(tmpPath);
                        // On failure every delta file written so far is removed, so the caller
                        // receives either the complete list or nothing.
                        foreach (string tmp in tmpList)
                        {
                            IOUtils.DeleteFileQuietly(tmp);
                        }
                    }
                }
            }
        }

        // Return: the path of final file
        private string ApplyDeltaObjects(string basisFilePath, List<string> deltaObjects)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Apply multiple delta objects to the basis file.  The size of list is " + deltaObjects.Count);
            }

            Rdiff.RdiffPatch patcher = new Rdiff.RdiffPatch(false);

            bool success = false;
            string previousFile = null;

            try
            {
                foreach (string deltaObject in deltaObjects)
                {
                    string tmpFile = DirectoryUtils.GetNewTempFileName();
                    patcher.Apply(basisFilePath, deltaObject, tmpFile);
                    // Each intermediate output is deleted once the next patch has consumed it. The
                    // caller-supplied basis is never deleted here, because previousFile starts as
                    // null.
                    IOUtils.DeleteFileQuietly(previousFile);
                    basisFilePath = previousFile = tmpFile;
                }

                success = true;
                return basisFilePath;
            }
            catch (Exception e)
            {
                throw new FatalException("Exception while applying delta objects.", e);
            }
            finally
            {
                if (!success)
                {
                    // On failure only the last intermediate file is removed. Earlier ones were
                    // already deleted inside the loop.
                    IOUtils.DeleteFileQuietly(previousFile);
                }
            }
        }


        // This function trys to get the file from LAN peer and ensure the the file exists properly.
        // If so, it copies the file to the destination, and set isLocalFileOK to true together with size,
        // hash and sigInfo(if write successfully) in the CopyResult object.  Otherwise we return an
        // empty CopyResult object
        private CopyResult CopyFileFromLANPeer(DownstreamObjectCommand command, RenleniaObject oldObject)
        {
            if (!RuntimeContext.GetContext().IsLANSyncEnabled)
            {
                return new CopyResult();
            }
            if (command.Size == 0)
            {
                return new CopyResult();
            }

            NSSandboxContext context = NSSandboxContainer.Instance.Get(command.RenleniaPath.Sandbox);
            NSPeerContainer peerContainer = context.NSPeerContainer;
            NSPeer peer = peerContainer.Get(command.SrcMachineName);
            if (peer == null)
            {
                log.DebugFormat("No suitable LAN sync peer for {0}", command.RenleniaPath);
                return new CopyResult();
            }

            string tmpFile = null;
            bool tmpFileIsGood = false;
            GetFileResult res;
            try
            {
                LANSyncClient client = new LANSyncClient(context, peer);

                res = client.GetFile(command);
                if (res.ReturnCode != LANSyncHeader.MsgCode.GET_FILE_SUCCESS)
                {
                    log.DebugFormat("Peer {0} rejects our request by code {1}", peer, res);
                    return new CopyResult();
                }

                tmpFile = DirectoryUtils.GetNewTempFileName(res.Size);

                using (FileStream tmpStream = new FileStream(tmpFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (Stream stream = res.Stream)
                {
                    IOUtils.StreamCopy(stream, tmpStream);
                    // A short read is treated as a misbehaving peer, which discards the temp file
                    // and falls back to the next source.
                    if (tmpStream.Length != res.Size)
                    {
                        throw new LANSyncPeerMisbehavingException("The advertised size is " + res.Size + " while we only get " + tmpStream.Length);
                    }
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("LAN sync get file {0} successfully", command.RenleniaPath.ToRenleniaPath());
                }
                tmpFileIsGood = true;
            }
            catch (IOException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Failed to get file from peer " + peer, e);
                }
                return new CopyResult();
            }
            catch (CryptographicException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Stream closed and we can not decrypt stream from peer " + peer, e);
                }
                return new CopyResult();
            }
            catch (SocketException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Can not connect to LAN peer " + peer, e);
                }
                return new CopyResult();
            }
            catch (LANSyncPeerMisbehavingException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("We get a wrong response header from peer.", e);
                }
                return new CopyResult();
            }
            finally
            {
                if (!tmpFileIsGood)
                {
                    IOUtils.DeleteFileQuietly(tmpFile);
                }
            }


            CopyResult result = new CopyResult();
            tmpFileIsGood = false;
            try
            {
                // The peer's reported hash and size decide which branch is taken. For an identical
                // file, the local hash check must also pass before the file is accepted.
                if (command.IsIdenticalFile(res.Sha256HashBase64, res.Size))
                {
                    result.isLocalFileOK = true;
                    result.sha256HashBase64 = res.Sha256HashBase64;
                    result.size = res.Size;
                    // Hash is properly calculated
                    try
                    {
                        if (HashEquals(tmpFile, result.sha256HashBase64))
                        {
                            result.sigInfo = BuildSignatureFromTmpFile(tmpFile, command);
                        }
                        else
                        {
                            log.Info("The file sent by the peer is not the same as the original file, do not use it");
                            return new CopyResult();
                        }
                    }
                    catch (IOException e)
                    {
                        // This is impossible
                        throw new FatalException("Why IOException when we are working on tmp file", e);
                    }
                    MoveFileToDest(command, oldObject, tmpFile);
                }
                else if (command.IsSameFileAsExAttr(res.Sha256HashBase64, res.Size))
                {
                    result.isLocalFileOK = true;
                    result.sha256HashBase64 = res.Sha256HashBase64;
                    result.size = res.Size;
                    result.localExAttr = new LocalNSExAttribute(command.Size, command.SHA256HashBase64);
                    MoveFileToDest(command, oldObject, tmpFile);
                }
                else
                {
                    log.Warn("downstream command is " + command + ", while we get LAN sync response with hash = " + res.Sha256HashBase64 + ", size = " + res.Size);
                    // A peer that sends content matching neither the command nor its original is
                    // removed from the container. The result stays not OK, so the server download
                    // follows.
                    peerContainer.Remove(peer);
                }
                tmpFileIsGood = true;
                return result;
            }
            finally
            {
                // The temp file is always deleted here. After a successful move its path no longer
                // exists, so the delete does nothing.
                IOUtils.DeleteFileQuietly(tmpFile);

                if (!tmpFileIsGood)
                {
                    if (result.sigInfo != null && result.sigInfo.IsValid())
                    {
                        RdiffHelper.DeleteSignatureQuietly(result.sigInfo.SigFileAbsolutePath);
                    }
                }
            }
        }

        private void MoveFileToDest(DownstreamObjectCommand command, RenleniaObject oldObject, string src)
        {
            // Whatever is at the destination is cleared first, because File.Move and
            // FileMode.CreateNew both fail if the target exists.
            TryToDeleteOrRenameDiskItem(oldObject, command.RenleniaPath);
            CreateParentDirectories(command.RenleniaPath);
            string dst = command.RenleniaPath.ToAbsolutePath();
            File.Move(src, dst);
        }
        private void MoveFileToDest(DownstreamObjectCommand command, RenleniaObject oldObject, Stream stream)
        {
            TryToDeleteOrRenameDiskItem(oldObject, command.RenleniaPath);
            CreateParentDirectories(command.RenleniaPath);

            using (FileStream fs = new FileStream(command.RenleniaPath.ToAbsolutePath(), FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                IOUtils.StreamCopy(stream, fs);
            }
        }

        /// <summary>
        /// This function builds the rdiff signature from the temporary file.
        /// 
        /// This is because we can not build the signature in the temporary directory and 
        /// copy the signature to the original directory, 
        /// because NTFS does not have orphan file cleanup, something will be wrong 
        /// if OS crashes when we move the signature file to the original directory, 
        /// but before writing the record back to DB
        /// </summary>
        private RdiffSigInfo BuildSignatureFromTmpFile(string tmpFile, DownstreamObjectCommand command)
        {
            long tmpLength = new FileInfo(tmpFile).Length;
            // Files of 65536 bytes or less return an empty signature, so no signature file is
            // created for them.
            if (tmpLength <= 65536)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("The file " + command.RenleniaPath + " with size " + tmpLength + " is too small, so don't create signature file");
                }
                return RdiffSigInfo.Init();
            }

            try
            {
                using (FileStream fs = new FileStream(tmpFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return RdiffHelper.BuildRdiffSignature(fs, command.RenleniaPath);
                }
            }
            catch (IOException e)
            {
                throw new FatalException("Unexpected exception because we are working on tmp file", e);
            }
        }

        private string CommandToDLCacheFile(DownstreamObjectCommand command)
        {
            // The Base64 hash is mapped to a file-name-safe form: '/' becomes '_', '+' becomes
            // '-', and padding '=' is dropped. For example, "a+b/c=" becomes "a-b_c". The same
            // content therefore always maps to the same cache file, which lets an interrupted
            // download resume.
            string p = command.SHA256HashBase64;
            StringBuilder builder = new StringBuilder(p.Length);
            for (int i = 0; i < p.Length; i++)
            {
                char c = p[i];
                if (c == '/')
                {
                    builder.Append('_');
                }
                else if (c == '+')
                {
                    builder.Append('-');
                }
                else if (c == '=')
                {
                    continue;
                }
                else
                {
                    builder.Append(c);
                }
            }
            return Path.Combine(DirectoryUtils.PATH_DLCACHE_DIR, builder.ToString());
        }

        // This function tries to download file using HTTP 1.1
        // We will keep download the file from the last truncated position until
        // file is successfully downloaded
        //
        // Return: the path of the file downloaded.  The outside code should be responsible
        // for deleting the file.
        private string DownloadFile(DownstreamObjectCommand command, RenleniaObject oldObject, string basisFilePath)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Try to download file " + command.RenleniaPath);
            }

            string tmpDBPath = CommandToDLCacheFile(command);

            List<string> deltaObjects = null;

            int resumeTimes = 0;
            try
            {
                while (true)
                {
                    try
                    {
                        GetRange range = null;

                        bool applyDelta = basisFilePath != null;

                        if (File.Exists(tmpDBPath))
                        {
                            long size = new FileInfo(tmpDBPath).Length;
                            // A cache file already at full size is returned as is. The caller
                            // checks only the size, not the hash.
                            if (size == command.Size)
                            {
                                log.InfoFormat("cache file has the same size as the command {0}, copy it directly", command);
                                return tmpDBPath;
                            }

                            // A partial cache forces a plain ranged download from the current
                            // offset, because deltas cannot be mixed with a partially downloaded
                            // file.
                            if (size > 0)
                            {
                                applyDelta = false;
                                range = new GetRange(size, command.Size);

                                log.InfoFormat("{0} times resume download from offset {1}", ++resumeTimes, range.Start);
                            }
                        }

                        // applyDelta is passed by ref. The server may decline deltas and send the
                        // whole file, and the branch below follows its answer.
                        using (Stream inputStream = RenleniaRequestHelper.DownloadFile(command.RenleniaPath,
                                                    oldObject == null ? 0 : oldObject.Version, command.Version,
                                                    ref applyDelta, range))
                        {

                            // Parse the input stream received from server, apply delta objects
                            if (applyDelta)
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Server returns back delta objects");
                                }
                                // It can close the inputStream
                                deltaObjects = ParseDeltaObjects(oldObject.Version, inputStream);

                                // Apply delta objects
                                return ApplyDeltaObjects(basisFilePath, deltaObjects);
                            }
                            else
                            {
                                // Or write the whole file
                                using (Stream fout = new FileStream(tmpDBPath, FileMode.Append, FileAccess.Write, FileShare.None))
                                {
                                    // Without a range the full size is expected. With one, only
                                    // the missing tail is appended to the cache file. For example,
                                    // a 1000-byte file with 400 cached requests 600 bytes.
                                    long toBeCopied = (range == null) ? command.Size : (range.End - range.Start);
                                    if (toBeCopied <= 0)
                                    {
                                        throw new InvalidOperationException("Why toBeCopied is " + toBeCopied);
                                    }
                                    IOUtils.StreamCopy(inputStream, fout, toBeCopied);
                                }

                                return tmpDBPath;
                            }
                        }
                    }
                    catch (ConnectionException e)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("connection exception", e);
                        }
                        // Connection failures retry without limit, with a 10-second pause each
                        // time. Each retry starts again from the cache file's current length.
                        Thread.Sleep(10000);
                    }
                }
            }
            finally
            {
                // Delta temp files are always removed. The patched result is a separate file that
                // is returned to the caller.
                if (deltaObjects != null)
                {
                    foreach (string str in deltaObjects)
                    {
                        IOUtils.DeleteFileQuietly(str);
                    }
                }
            }
        }

        // Calculate the SHA(native) hash
        private bool HashEquals(RenleniaPath path, string sha256HashBase64)
        {
            return HashEquals(path.ToAbsolutePath(), sha256HashBase64);
        }
        private bool HashEquals(string absolutePath, string sha256HashBase64)
        {
            using (FileStream file = new FileStream(absolutePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BlockListCalculator calc = BlockListCalculator.GetCalculator(file);
                calc.Calculate();
                return sha256HashBase64.Equals(calc.BlockListName.SHA256HashBase64);
            }
        }

        private void MoveEmtpyFileToDest(DownstreamObjectCommand command, RenleniaObject oldObject)
        {
            TryToDeleteOrRenameDiskItem(oldObject, command.RenleniaPath);

            CreateParentDirectories(command.RenleniaPath);

            string localPath = command.RenleniaPath.ToAbsolutePath();

            File.Create(localPath).Close();
        }

        // Try to dest the file from server.  Return the ResutlTuple, from which we can obtain the hash and the size of the file.
        // Note that the hash is obtained by calculating the NATIVE hash
        // NOTE: Caller should catch a ConnectionException, and try to close the connection properly
        private RdiffSigInfo DownloadFromServer(DownstreamObjectCommand command, RenleniaObject oldObject)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("No duplicate file in local file system for " + command.RenleniaPath + " , try to download it from server");
            }


            // we don't need to download the file if it is empty
            // the stupid HttpWebRequests cannot handle Range request like "Range: bytes=0--1",
            // it just returns the whole file.
            if (command.Size == 0)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Empty file {0}, try to create it", command.RenleniaPath);
                }

                MoveEmtpyFileToDest(command, oldObject);

                return RdiffSigInfo.Init();
            }

            // prepare the basis version when it is needed
            string basisFilePath = null;
            string tmpFile = null;

            RdiffSigInfo sigInfo = RdiffSigInfo.Init();
            bool commitSignature = false;

            try
            {
                // Copy the basis version if needed, the file downloaded may conflict with the original file with the same path
                basisFilePath = CaptureBasisVersion(oldObject);

                // The basis is captured before the old item is deleted or renamed, because the
                // capture reads the file at the old path.
                TryToDeleteOrRenameDiskItem(oldObject, command.RenleniaPath);

                tmpFile = DownloadFile(command, oldObject, basisFilePath);

                // A size mismatch is reported through Preconditions.CheckState before the file is
                // moved into place.
                Preconditions.CheckState(new FileInfo(tmpFile).Length == command.Size,
                        "Tmp file size not equal with command size, {0} vs. {1}",
                        new FileInfo(tmpFile).Length, command.Size);

                // Create rdiff signature
                sigInfo = BuildSignatureFromTmpFile(tmpFile, command);

                // Now we have a valid file, yeah!
                if (log.IsDebugEnabled)
                {
                    log.Debug("Finished downloading file, trying to copy it to " + command.RenleniaPath);
                }

                CreateParentDirectories(command.RenleniaPath);

                // NOTE: The parent directories may or may not exist,  and sadly
                // .Net cannot handle parent directory non-existence
                // When file is leftMove, the file attribute remains the same.
                File.Move(tmpFile, command.RenleniaPath.ToAbsolutePath());

                commitSignature = true;
                return sigInfo;
            }
            finally
            {
                // Once the move has succeeded, the tmpFile path no longer exists, so deleting it
                // does nothing. On failure it removes the download, and the basis copy is deleted
                // in both cases.
                IOUtils.DeleteFileQuietly(tmpFile);
                IOUtils.DeleteFileQuietly(basisFilePath);


                if (!commitSignature)
                {
                    if (sigInfo.IsValid())
                    {
                        RdiffHelper.DeleteSignatureQuietly(sigInfo.SigFileAbsolutePath);
                    }
                }
            }
        }

        private void CreateParentDirectories(RenleniaPath path)
        {
            // Create all the unexisting parent directories of file
            List<RenleniaPath> directoriesToBeCreated = new List<RenleniaPath>();
            // The walk goes up until it finds an existing ancestor, then creates the missing
            // levels from the top down, because each directory needs its parent to exist first.
            while (!path.IsRoot)
            {
                RenleniaPath parent = path.GetParent();

                // It is so rare for the disk item to disappear, so we won't handle this condition here
                if (Directory.Exists(parent.ToAbsolutePath()))
                {
                    break;
                }

                directoriesToBeCreated.Add(parent);

                path = parent;
            }

            // Create all the directories
            for (int i = directoriesToBeCreated.Count - 1; i >= 0; i--)
            {
                RenleniaPath dirToCreate = directoriesToBeCreated[i];

                // Doule-check the direcotry existance, but if the directory is created(very rare)
                // we should not delete the disk item because the record we have in db is merely
                // "virtual" item, which usually has no mtime and could have different size
                if (!Directory.Exists(dirToCreate.ToAbsolutePath()))
                {
                    // A file could be sitting where a directory is needed, so it is cleared first.
                    // Null is passed because the DB record cannot be trusted for this path.
                    TryToDeleteOrRenameDiskItem(null, dirToCreate);
                    TryCreateDirectory(dirToCreate);

                    // This may lower the collision rates
                    Thread.Sleep(50);
                }
            }

        }

        private void CreateDirectory(DownstreamObjectCommand command, RenleniaObject oldObject)
        {
            RenleniaPath path = command.RenleniaPath;

            // Another thread might have already created the directory
            if (Directory.Exists(path.ToAbsolutePath()))
            {
                return;
            }

            TryToDeleteOrRenameDiskItem(oldObject, path);

            CreateParentDirectories(path);

            TryCreateDirectory(path);
        }

        private void TryCreateDirectory(RenleniaPath path)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Try to create directory at " + path);
            }
            Directory.CreateDirectory(path.ToAbsolutePath());
        }

        private static void SetModifiedTime(RenleniaPath nsPath, ExAttribute attr)
        {
            string path = nsPath.ToAbsolutePath();

            // A missing time or one of zero or less leaves the filesystem time unchanged.
            if (attr == null || attr.ModifiedTimeInSeconds <= 0)
            {
                // we don't want to set last modified time here.
                return;
            }

            try
            {
                // A failure to set the time is only logged and does not fail the update.
                File.SetLastWriteTime(path, BasicUtils.FromJavaUtcTimeToLocalTime(attr.ModifiedTimeInSeconds * 1000));
            }
            catch (Exception e)
            {
                // happens on Mac OS, as Mac OS X has stricter filename check.
                log.Info("can't set the modified time of file or dir", e);
            }
        }

        public void Process(DownstreamObjectCommand command, RenleniaObject oldObject)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Process downstream update command: " + command);
            }
            switch (command.ObjectType)
            {

                case ObjectType.FILE:
                    {
                        RdiffSigInfo sigInfo;
                        string sha256HashBase64;
                        long size;
                        LocalNSExAttribute localExAttr;

                        // if the file on disk has the same size and last sha has been calculated, or
                        // the content is exactly the same as the content we want
                        CopyResult result;
                        // Sources are tried in order of cost: the file already on disk, then an
                        // identical file elsewhere in any sandbox, then a LAN peer, and only then
                        // the server. The short-circuit stops at the first source that reports
                        // isLocalFileOK, and result keeps that source's CopyResult.
                        if ((result = IsOnDiskFileSameAsCommand(command, oldObject)).isLocalFileOK
                            || (result = CopyFromLocalFile(command, oldObject)).isLocalFileOK
                            || (result = CopyFileFromLANPeer(command, oldObject)).isLocalFileOK
                        )
                        {
                            sigInfo = result.sigInfo;
                            sha256HashBase64 = result.sha256HashBase64;
                            size = result.size;
                            localExAttr = result.localExAttr;
                        }
                        else
                        {
                            // Only the server path trusts the command's hash and size outright.
                            // The other paths report the hash they actually observed, which can be
                            // the extended-attribute original rather than the command's.
                            sigInfo = DownloadFromServer(command, oldObject);
                            sha256HashBase64 = command.SHA256HashBase64;
                            size = command.Size;
                            localExAttr = null;
                        }

                        // Set the lastModified if extended attribute has set
                        SetModifiedTime(command.RenleniaPath, command.ExAttr);

                        string p = command.RenleniaPath.ToAbsolutePath();
                        FileFingerprint f = new FileFingerprint(p);
                        RenleniaObject.Builder b = RenleniaObject.Builder.FileBuilder(command.RenleniaPath, f, command.Version, sha256HashBase64)
                            .LocalExAttr(localExAttr);
                        // SaveFileObject deletes the signature file if writing the DB record
                        // fails, so no orphan signature stays behind without a record.
                        SaveFileObject(b, sigInfo, oldObject);

                        // Record downloaded file for retreat download
                        RuntimeContext.GetContext().DownloadHistory.NoteFileDownloaded(command.RenleniaPath);

                        break;
                    }
                case ObjectType.DIRECTORY:
                    {
                        CreateDirectory(command, oldObject);

                        RenleniaObject nbDir = RenleniaObject.Builder.DirectoryBuilder(command.RenleniaPath, command.Version).Build();

                        SaveDirObject(nbDir, oldObject);

                        break;
                    }
            }
        }
    }
}
