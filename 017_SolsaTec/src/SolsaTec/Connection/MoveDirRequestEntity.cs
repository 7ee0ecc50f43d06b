using log4net;
using SolsaTec.Common;
using Renlenia.Common.fbs;
using SolsaTec.Connection.Content;
using SolsaTec.Connection.Shims;
using SolsaTec.Exceptions;
using SolsaTec.UI;
using SolsaTec.Utils;
using SyvoNor.Local;

using SyvoNor.Utils;
using Pri.LongPath;


using System.Collections.Generic;
using Renlenia.Common.SandboxACL;


using SolsaTec.Connection.Context;
using Newtonsoft.Json;
using SolsaTec.Builders;
using Renlenia.Common.Models;
using SolsaTec.API;
using Renlenia.Common.Utils;

namespace SolsaTec.Connection
{
    /// <summary>
    /// No JSON attributes, so Newtonsoft.Json serializes every public field under its own name;
    /// metaDataRequests may be null.
    /// </summary>
    internal class MoveDirRequestEntity
    {
        public string srcPath;
        public string destPath;
        public List<RenleniaRequest.WriteObjectMetaRequestEntity> metaDataRequests;
    }
}
