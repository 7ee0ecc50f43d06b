/*
 * Carries the outcome of a LANSync file request: either a failure code alone, or the success code
 * together with a body stream, its Base64 SHA-256 hash and its size. All fields are readonly, so a
 * result never changes after construction.
 */
using System.IO;

namespace SolsaTec.LANSync.Client
{
    public class GetFileResult
    {
        public GetFileResult(LANSyncHeader.MsgCode returnCode)
        {
            this.returnCode = returnCode;
            this.stream = null;
            this.sha256HashBase64 = null;
            this.size = 0;
        }

        /// <summary>
        /// Always records GET_FILE_SUCCESS; the holder of the result takes over the stream.
        /// </summary>
        public GetFileResult(Stream stream, string sha256HashBase64, long size)
        {
            this.returnCode = LANSyncHeader.MsgCode.GET_FILE_SUCCESS;
            this.stream = stream;
            this.sha256HashBase64 = sha256HashBase64;
            this.size = size;
        }

        private readonly LANSyncHeader.MsgCode returnCode;
        private readonly Stream stream;
        private readonly string sha256HashBase64;
        private readonly long size;

        public LANSyncHeader.MsgCode ReturnCode { get { return returnCode; } }
        public Stream Stream { get { return stream; } }
        public string Sha256HashBase64 { get { return sha256HashBase64;} }
        public long Size { get { return size; } }
    }
}
