using System.IO;
using Downstream;
using SolsaTec.Common;
using SolsaTec.Connection;

namespace App.Resources
{
    /// <summary>
    /// The calls of the 016 handlers on their base, in the 016 types (ContentHasher, FileEntry,
    /// SigFileInfo); each does what <see cref="Downstream.SyncHandler"/> does for the 017 handlers.
    /// </summary>
    internal abstract partial class CommandHandlerBase
    {
        /// <summary>Files of this size or less get no rdiff signature (delta anchor).</summary>
        protected const long SigFileThreshold = 65536L;

        /// <summary>Builds the rdiff signature of the open file into the signature cache.</summary>
        protected SigFileInfo GenerateSigFile(FileStream stream, RenleniaPath nsPath)
        {
            return SigFileInfo.From(CreateSignatureFile(stream, nsPath));
        }

        /// <summary>Reuses the object's signature when it is still on disk, else builds one from the stream.</summary>
        protected SigFileInfo CreateAndPutSigFile(string sigFilePath, long sigFileCrc32, FileStream stream, RenleniaPath nsPath)
        {
            return SigFileInfo.From(CreateSignature(sigFilePath, sigFileCrc32, stream, nsPath));
        }

        /// <summary>Copies an object's signature to the signature cache path of <paramref name="nsPath"/>.</summary>
        protected SigFileInfo DownstreamFolderPatchSync(string sigFilePath, long sigFileCrc32, RenleniaPath nsPath)
        {
            return SigFileInfo.From(CopySignature(sigFilePath, sigFileCrc32, nsPath));
        }

        /// <summary>
        /// Sends the content the hasher has digested as blocks: nothing when the server already has
        /// the block list, otherwise each block it lacks (a single block is always sent), then the
        /// block list under the file digest's name. The content is kept as the local file's, so the
        /// entry names no full or delta object and no transformed digest.
        /// </summary>
        protected FileEntry ResolveFileEntry(RenleniaPath path, Stream stream, string localPath, ContentHasher hasher)
        {
            FileDigest digest = hasher.Digest;
            var entry = new FileEntry();
            if (ApiEndpoints.CheckBlockList(digest.RecordBase64))
            {
                return entry;
            }
            Stream body = WrapStream(path, stream);
            bool singleBlock = hasher.Chunks.Count == 1;
            long offset = 0;
            foreach (ChunkDigest chunk in hasher.Chunks)
            {
                if (singleBlock || !ApiEndpoints.CheckBlock(chunk.RecordBase64))
                {
                    stream.Seek(offset, SeekOrigin.Begin);
                    ApiEndpoints.StoreBlock(body, chunk.Size, chunk.RecordUrlSafeBase64, CompressionMethod.NONE);
                }
                offset += chunk.Size;
            }
            ApiEndpoints.StoreBlockList(hasher.ChunkUrlSafeList, digest.RecordUrlSafeBase64);
            return entry;
        }
    }
}
