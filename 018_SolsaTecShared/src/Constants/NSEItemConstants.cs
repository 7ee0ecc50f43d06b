/*
 * Holds one shared string constant naming the NSEXT data format.
 */
using SolsaTec.Shared.Constants;

namespace SolsaTec.Shared.Constants
{
    public class NSEItemConstants
    {
        public const string NS_EXTENSION_DATA_FORMAT = "NSEXT";
    }
}
