/*
 * Uploads a local file to a remote path. It makes sure the remote parent folders exist, hashes the
 * open stream, and resolves a file entry from the path and hash. It then registers the file on the
 * server and either sends the content or commits metadata only.
 */
using System;
using System.IO;
using log4net;
using SolsaTec.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;

namespace App.Resources
{
    internal class UploadHandler : UpstreamFileCommand
    {
        public UploadHandler() { }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(UploadHandler));

        public override void Execute(UpstreamCommand command, FileStream fileStream, string localPath, FileFingerprint fingerprint)
        {
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("" + command.RenleniaPath?.ToString());
            }
            SandboxDirectoryEnsurer.EnsureParentDirectories(command.RenleniaPath);
            // The digest is taken before any server call, and its base64 hash is both logged and
            // stored in the object built below.
            ContentHasher hasher = ContentHasher.Create(fileStream);
            hasher.ProcessStream();
            FileDigest digest = hasher.Digest;
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("" + digest.HashBase64);
            }
            FileEntry entry = ResolveFileEntry(command.RenleniaPath, fileStream, localPath, hasher);
            // An entry that already has a Location stops the upload with an exception before
            // anything is created on the server.
            if (entry.Location != null)
            {
                throw new ApplicationException("");
            }
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug(command.RenleniaPath?.ToString() + "" + (entry.IsValid ? "" : "") + "");
            }
            UpdateMetaDataResult result = CreateFileOnServer(digest, command.RenleniaPath, entry, fingerprint);
            RenleniaObject.Builder builder = RenleniaObject.Builder.FileBuilder(result.path, fingerprint, result.version, digest.HashBase64);
            // With no Kind digest, the file content is sent along with the builder and the stream.
            // With one, only metadata plus a local attribute holding that digest's size and hash
            // is committed, and no content is passed.
            if (entry.Kind == null)
            {
                SubmitFileWithSignature(builder, null, -1L, fileStream);
                return;
            }
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug("");
            }
            FileDigest localDigest = entry.Kind;
            builder.LocalExAttr(new LocalNSExAttribute(localDigest.Size, localDigest.HashBase64));
            AccountApi.CommitObject(builder.Build());
        }
    }
}
