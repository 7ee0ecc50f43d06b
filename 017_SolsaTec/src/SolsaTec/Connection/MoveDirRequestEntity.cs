/*
 * Groups the source and destination paths of a directory move with a list of
 * RenleniaRequest.WriteObjectMetaRequestEntity objects, as three public mutable fields.
 */
using log4net;
using SolsaTec.Common;
using SolsaTec.Connection.Shims;
using SolsaTec.Exceptions;

using SyvoNor.Utils;
using Pri.LongPath;


using System.Collections.Generic;
using static Renlenia.Common.SandboxACL;


using Newtonsoft.Json;
using Renlenia.Common.Models;

namespace SolsaTec.Connection
{
    internal class MoveDirRequestEntity
    {
        public string srcPath;
        public string destPath;
        public List<RenleniaRequest.WriteObjectMetaRequestEntity> metaDataRequests;
    }
}
