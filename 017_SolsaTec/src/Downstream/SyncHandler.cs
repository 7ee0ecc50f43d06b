using System.IO;
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace Downstream
{
    /// <summary>
    /// What an upload left on the server: either a block list (the content digest's record names
    /// it) or a full object, and whether the content was sent compressible. LocalDigest/ServerDigest
    /// are set only when the server keeps other bytes than the local file's.
    /// </summary>
    internal class UploadPlan
    {
        public string FullObjectNameBase64 { get; set; }
        public string DeltaObjectNameBase64 { get; set; }
        public bool Compressible { get; set; }
        public ContentDigest LocalDigest { get; set; }
        public ContentDigest ServerDigest { get; set; }
        public string HashError { get; set; }
    }

    /// <summary>
    /// Base of the upstream handlers (upload, update, delete, revert, shortcut): sends a file's
    /// content as blocks the server does not have yet, and keeps the rdiff signature files that
    /// later downloads use as delta anchors.
    /// </summary>
    internal abstract class SyncHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SyncHandler));

        /// <summary>
        /// Sends the content of <paramref name="stream"/> as blocks: nothing when the server already
        /// has the whole block list, otherwise each block it lacks (a single block is always sent),
        /// then the block list itself under the content digest's name.
        /// </summary>
        protected UploadPlan UploadContent(RenleniaPath path, Stream stream, string localPath, DigestBuilder digestBuilder)
        {
            ContentDigest digest = digestBuilder.Digest;
            var plan = new UploadPlan();
            if (ApiEndpoints.CheckBlockList(digest.RecordBase64))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Block list of " + path + " is on the server already");
                }
                return plan;
            }

            var blocks = digestBuilder.Blocks;
            // Blocks are read through the subclass's wrapper (throttling, progress); the position
            // is set on the underlying stream, which the wrappers read from without buffering.
            Stream body = WrapStream(path, stream);
            bool singleBlock = blocks.Count == 1;
            long offset = 0;
            foreach (BlockRecord block in blocks)
            {
                if (singleBlock || !ApiEndpoints.CheckBlock(block.RecordBase64))
                {
                    stream.Seek(offset, SeekOrigin.Begin);
                    ApiEndpoints.StoreBlock(body, block.Length, block.RecordUrlSafeBase64, CompressionMethod.NONE);
                }
                offset += block.Length;
            }
            ApiEndpoints.StoreBlockList(digestBuilder.BlockHashes, digest.RecordUrlSafeBase64);
            return plan;
        }

        /// <summary>
        /// The stream the block contents are read from; subclasses wrap it to report progress or
        /// to throttle. The base sends the file stream as it is.
        /// </summary>
        protected virtual Stream WrapStream(RenleniaPath path, Stream stream)
        {
            return stream;
        }

        /// <summary>A new version of an existing object goes up the same way as new content.</summary>
        protected UploadPlan UploadNewVersion(RenleniaPath path, Stream stream, string localPath, DigestBuilder digestBuilder)
        {
            return UploadContent(path, stream, localPath, digestBuilder);
        }

        protected UploadPlan UploadNewVersion(RenleniaPath path, Stream stream, string localPath, DigestBuilder digestBuilder,
            RenleniaObject previous)
        {
            return UploadContent(path, stream, localPath, digestBuilder);
        }

        /// <summary>Builds the rdiff signature of the open file into the signature cache.</summary>
        protected SignatureEntry CreateSignatureFile(FileStream stream, RenleniaPath nsPath)
        {
            stream.Seek(0, SeekOrigin.Begin);
            return SignatureFileHelper.BuildSignature(stream, nsPath, false);
        }

        /// <summary>
        /// Reuses the object's existing signature when it is still on disk,
        /// otherwise builds a new one from the stream.
        /// </summary>
        protected SignatureEntry CreateSignature(string sigFilePath, long sigFileSize, FileStream stream, RenleniaPath nsPath)
        {
            var copied = CopySignature(sigFilePath, sigFileSize, nsPath);
            return copied.IsValid() ? copied : CreateSignatureFile(stream, nsPath);
        }

        /// <summary>
        /// Copies an existing signature file to the signature cache path of <paramref name="nsPath"/>;
        /// an empty entry when there is none.
        /// </summary>
        protected SignatureEntry CopySignature(string sigFilePath, long sigFileSize, RenleniaPath nsPath)
        {
            if (string.IsNullOrEmpty(sigFilePath) || sigFileSize == -1 || !File.Exists(sigFilePath))
            {
                return SignatureEntry.CreateEmpty();
            }
            return new SignatureEntry(SignatureFileHelper.CopyFileToSignatureCache(sigFilePath, nsPath), sigFileSize);
        }

        protected void EnsureParentDirectory(RenleniaPath path)
        {
            var parent = Path.GetDirectoryName(path.ToAbsolutePath());
            if (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
            {
                Directory.CreateDirectory(parent);
            }
        }
    }
}

namespace App.Resources
{
    /// <summary>The 016 handlers' name for <see cref="Downstream.SyncHandler"/>, the base of the upstream handlers.</summary>
    internal abstract partial class CommandHandlerBase : Downstream.SyncHandler
    {
    }
}
