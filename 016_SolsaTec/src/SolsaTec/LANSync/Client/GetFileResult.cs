/*
 * Holds the outcome of a LAN file request. It is either a failure code alone, with a null stream,
 * a null hash and zero size, or GET_FILE_SUCCESS together with the content stream, the Base64
 * SHA-256 hash and the size the peer reported. LANSyncClient.GetFile builds both forms.
 */
namespace SolsaTec.LANSync.Client
{
    public class GetFileResult
    {
        private readonly LANSyncHeader.MsgCode returnCode;
        private readonly System.IO.Stream stream;
        private readonly string sha256HashBase64;
        private readonly long size;

        public GetFileResult(LANSyncHeader.MsgCode returnCode)
        {
            this.returnCode = returnCode;
            this.stream = null;
            this.sha256HashBase64 = null;
            this.size = 0;
        }

        public GetFileResult(System.IO.Stream stream, string sha256HashBase64, long size)
        {
            this.returnCode = LANSyncHeader.MsgCode.GET_FILE_SUCCESS;
            this.stream = stream;
            this.sha256HashBase64 = sha256HashBase64;
            this.size = size;
        }

        public LANSyncHeader.MsgCode ReturnCode
        {
            get { return returnCode; }
        }

        public System.IO.Stream Stream
        {
            get { return stream; }
        }

        public string Sha256HashBase64
        {
            get { return sha256HashBase64; }
        }

        public long Size
        {
            get { return size; }
        }
    }
}
