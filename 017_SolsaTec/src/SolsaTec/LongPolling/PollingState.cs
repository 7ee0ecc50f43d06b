/*
 * Long-polling states, from disabling everything up to enabling all polling.
 */
namespace SolsaTec.LongPolling
{
    public enum PollingState
    {
        DISABLE_ALL = 0,
        DISABLE_EVENT_POLLING = 1,
        DISABLE_PEER_POLLING = 2,
        RESART_EVENT_POLLING = 3,
        ENABLE_ALL = 4
    }
}
