/*
 * Kinds of disk event: a file change, a directory change, or no operation.
 */
using SolsaTec.Common;
using SolsaTec.Disk;

namespace SolsaTec.Disk {
    public enum EventType {
        FILE_CHANGE,
        DIR_CHANGE,
        NOOP
    }
}
