/*
 * Polling modes, from all polling disabled to all enabled, including a restart of event polling.
 */
namespace SolsaTec.LongPolling {
    public enum PollingState {
        DISABLE_ALL,
        DISABLE_EVENT_POLLING,
        DISABLE_PEER_POLLING,
        RESART_EVENT_POLLING,
        ENABLE_ALL
    }
}
