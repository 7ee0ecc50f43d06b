/*
 * Plain data for a directory move: source and destination paths plus a list of metadata write
 * requests.
 */
namespace SolsaTec.Connection
{
    using System.Collections.Generic;
    using RenleniaRequest;

    internal class MoveDirRequestEntity
    {
        public string srcPath;
        public string destPath;
        public List<WriteObjectMetaRequestEntity> metaDataRequests;
    }
}
