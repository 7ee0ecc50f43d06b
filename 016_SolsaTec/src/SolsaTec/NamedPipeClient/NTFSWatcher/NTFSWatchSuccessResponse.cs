/*
 * Parsed success reply to a watch request, carrying a journal identifier and the latest update
 * sequence number. FromStream expects the reader to be positioned at the start of the body.
 */
using System.IO;

namespace SolsaTec.NamedPipeClient.NTFSWatcher
{
    class NTFSWatchSuccessResponse
    {
        public const int RESPONSE_CODE_WATCH_SUCCESS = 4097;
        private readonly long journalID;
        private readonly long latestUSN;

        public long JournalID
        {
            get { return journalID; }
        }

        public long LatestUSN
        {
            get { return latestUSN; }
        }

        public NTFSWatchSuccessResponse(long journalID, long nextUSN) {
            this.journalID = journalID;
            this.latestUSN = nextUSN;
        }

        public static NTFSWatchSuccessResponse FromStream(int bodyLength, BinaryReader reader) {
            // The body must be exactly two 64-bit integers (16 bytes). Any other length is
            // reported as a malformed response before anything is read from the stream.
            if (bodyLength != 16) {
                throw new NTFSWatcherException(NTFSWatcherException.FailReason.MalformedResponse);
            }
            long journalID = reader.ReadInt64();
            long nextUSN = reader.ReadInt64();

            return new NTFSWatchSuccessResponse(journalID, nextUSN);
        }

        public override string ToString()
        {
            return string.Format("NTFSWatchSuccessResponse: [JournalID: {0}], [NextUSN: {1}]", journalID, latestUSN);
        }
    }
}
