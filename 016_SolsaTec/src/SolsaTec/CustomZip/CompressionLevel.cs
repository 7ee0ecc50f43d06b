/*
 * Names integer compression settings, each with an explicit value from -1 to 9.
 */
using log4net;
using log4net.Util;
using SolsaTec.CustomZip;
using Pri.LongPath;

namespace SolsaTec.CustomZip {
    public enum CompressionLevel {
        BEST_COMPRESSION = 9,
        BEST_SPEED = 1,
        DEFAULT_COMPRESSION = -1,
        NO_COMPRESSION = 0,
        DEFLATED = 8
    }
}
