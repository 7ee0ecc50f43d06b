using SolsaTec.Common;
using Renlenia.Common;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Describes a change to a file the server already holds; oldObject is the earlier version.
    /// </summary>
    public struct ModifyFileParam
    {
        public RenleniaObject oldObject;
        public long size;
        public string hashBase64;
        public string fullObjectNameBase64;
        /// <summary>
        /// Name of the delta object, which sits beside the name of the full object.
        /// </summary>
        public string deltaObjectNameBase64;
        public string blockListNameBase64;
        /// <summary>
        /// Version number the file should have once the change is stored.
        /// </summary>
        public long newVersion;
        public bool compressible;
        /// <summary>
        /// When this field is not null, overwrite the local sha256 hash to the <see cref="ExAttribute.Sha256"/>
        /// from the server.
        /// </summary>
        public ExAttribute exAttr;
    }
}
