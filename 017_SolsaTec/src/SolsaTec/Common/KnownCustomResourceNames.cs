/*
 * Collects the resource name strings for each notification-icon state so callers refer to them by
 * constant; TrafficRateExhausted uses the NOT_AVAILABLE name.
 */
namespace SolsaTec.Common
{
    public class KnownCustomResourceNames
    {
        public const string NotifyNormal = "NOTIFY_ICON_NORMAL";
        public const string NotifyOffline = "NOTIFY_ICON_OFFLINE";
        public const string NotifyPaused = "NOTIFY_ICON_PAUSED";
        public const string NotifySynchronized = "NOTIFY_ICON_SYNCHRONIZED";
        public const string NotifySynchronizing = "NOTIFY_ICON_SYNCHRONIZING";
        public const string NotifyTrafficRateExhausted = "NOTIFY_ICON_NOT_AVAILABLE";
    }
}
