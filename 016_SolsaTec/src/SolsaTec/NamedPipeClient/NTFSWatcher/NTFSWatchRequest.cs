/*
 * Serializes a request to watch an NTFS volume's change journal into a length-prefixed binary
 * message for the named-pipe client. writeToStream writes, little-endian through BinaryWriter, the
 * body size, command code 1, the volume letter as one byte, the journal id, the starting USN, the
 * path count, and then each path as a byte length followed by its UTF-16LE bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using SyvoNor.Utils;

namespace SolsaTec.NamedPipeClient.NTFSWatcher
{
    class NTFSWatchRequest
    {
        private const int COMMAND_CODE = 1;

        public NTFSWatchRequest(char volume, long journalID, long startUSN, List<string> volumeRelativePaths)
        {
            this.volume = volume;
            this.journalID = journalID;
            this.startUSN = startUSN;
            this.volumeRelativePaths = volumeRelativePaths;
        }

        public void writeToStream(System.IO.Stream stream)
        {
            // 25 is 4 for the command, 1 for the volume, 8 and 8 for the journal id and USN, and 4
            // for the count; the size field itself is excluded. Each path adds 4 plus 2 bytes per
            // char, so one path "ab" gives 25 + 4 + 4 = 33.
            int dataSize = 25;
            foreach(string path in volumeRelativePaths){
                dataSize+=4;
                dataSize+=2*path.Length;
            }

            var writer = new BinaryWriter(stream);
            writer.Write(dataSize);
            writer.Write(COMMAND_CODE);
            // Casting the char to byte keeps only its low 8 bits.
            writer.Write((byte) volume);
            writer.Write(journalID);
            writer.Write(startUSN);
            writer.Write(volumeRelativePaths.Count);
            foreach (string path in volumeRelativePaths)
            {
                // 2 * Length equals the byte count of Encoding.Unicode, which uses two bytes per
                // UTF-16 char.
                writer.Write(2 * path.Length);
                writer.Write(Encoding.Unicode.GetBytes(path));
            }
        }

        public override string ToString()
        {
            return String.Format("NTFSWatchRequest: [volume: {0}], [journalID: {1}], [startUSN: {2}], [volumeRelativePaths: {3}]", volume, journalID, startUSN, JsonUtils.SerializeObject(volumeRelativePaths));
        }

        private readonly char volume;
        private readonly long journalID;
        private readonly long startUSN;
        private readonly List<string> volumeRelativePaths;
    }
}
