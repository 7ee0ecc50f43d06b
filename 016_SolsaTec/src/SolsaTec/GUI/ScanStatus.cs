/*
 * Lists the stages a scan moves through and its two outcomes.
 */
namespace SolsaTec.GUI
{
    internal enum ScanStatus
    {
        Scanning,
        Processing,
        Success,
        Failed
    }
}
