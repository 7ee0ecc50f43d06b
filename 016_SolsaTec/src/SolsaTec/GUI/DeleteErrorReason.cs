/*
 * Reasons a delete can fail: path too long, no write access, or cannot delete.
 */
namespace SolsaTec.GUI {
    public enum DeleteErrorReason {
        PathTooLong,
        NoWriteAccess,
        CantDelete
    }
}
