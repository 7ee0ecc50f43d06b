using SolsaTec.Common;
using Renlenia.Common;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Values sent to create a new file on the server; all hashes and object names are Base64.
    /// </summary>
    public struct CreateFileParam
    {
        /// <summary>
        /// As a struct, a copy of this value is taken whenever it is passed or assigned.
        /// </summary>
        public RenleniaPath path;
        public long size;
        public string hashBase64;
        public string fullObjectNameBase64;
        public string blockListNameBase64;
        public bool compressible;
        /// <summary>
        /// When this field is not null, overwrite the local sha256 hash to the <see cref="ExAttribute.Sha256"/>
        /// from the server.
        /// </summary>
        public ExAttribute exAttr;
    }
}
