/*
 * Holds one process-wide set of server-supplied settings. The eagerly created instance starts with
 * a zero-limit rate limiter and default flags, and ApplyEtpConf replaces them from a bean and
 * forwards the same bean to CustomResourcesManager.
 */
using SolsaTec.Common;
using SolsaTec.Helpers;
using log4net;

namespace SolsaTec.Context
{
    class EtpConfig
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EtpConfig));
        private static readonly EtpConfig instance = new EtpConfig();

        public static EtpConfig Instance
        {
            get
            {
                return instance;
            }
        }

        private EtpConfig()
        {
            // This limiter stays in use until a bean with a non-zero speed limit arrives.
            this.rateLimiter = new TrafficRateLimiter(0);
        }

        private bool preferNativeEmailClient;
        public bool PreferNativeEmailClient
        {
            get
            {
                return preferNativeEmailClient;
            }
        }

        private TrafficRateLimiter rateLimiter;
        public TrafficRateLimiter TrafficRateLimiter
        {
            get
            {
                return rateLimiter;
            }
        }

        private bool useSSL;
        public bool UseSSL
        {
            get
            {
                return useSSL;
            }
        }

        private bool useCustomAuth;
        public bool UseCustomAuth
        {
            get
            {
                return useCustomAuth;
            }
        }

        public void ApplyEtpConf(EtpConfBean bean)
        {
            lock (this)
            {
                this.preferNativeEmailClient = bean.preferNativeEMailClient;
                // A zero speed limit leaves the current limiter in place, so once a non-zero limit
                // has been applied, a later zero does not undo it.
                if (bean.speedLimitInBytesPerSeconds != 0)
                {
                    log.InfoFormat("Set traffic rates limit to {0} bytes per second", bean.speedLimitInBytesPerSeconds);
                    this.rateLimiter = new TrafficRateLimiter(bean.speedLimitInBytesPerSeconds);
                }
                this.useSSL = bean.useSSL;
                this.useCustomAuth = bean.useCustomAuth;
                // The forward runs while this lock is still held, so both updates finish before
                // another ApplyEtpConf call can start.
                CustomResourcesManager.Instance.ApplyEtpConf(bean);
            }
        }
    }
}
