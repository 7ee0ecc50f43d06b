/*
 * Lists the compression choices: none, GZIP or DEFLATE.
 */
using SolsaTec.Common;
using SolsaTec.Helpers;
using SolsaTec.OutlookAddIn;
using SolsaTec.Shared;
using Newtonsoft.Json;

namespace SolsaTec.Connection {
    public enum CompressionMethod {
        NONE,
        GZIP,
        DEFLATE
    }
}
