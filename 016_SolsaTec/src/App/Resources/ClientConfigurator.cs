/*
 * Holds one shared set of client settings for the whole process, filled in from an EtpConfBean by
 * Apply and read back through getters. The static constructor creates the single instance. Apply
 * copies the email-client, SSL and custom-auth flags and replaces the upload rate limiter only
 * when the config gives a non-zero limit. It can also set the SyncSession quota from the maximum
 * file size, then passes the same config to CustomizationManager. Only Apply takes the lock; the
 * getters read the fields without it.
 */
using log4net;
using SolsaTec;
using SolsaTec.Helpers;

namespace App.Resources
{
    internal class ClientConfigurator
    {
        private static readonly ILog log;

        private static readonly ClientConfigurator instance;

        private bool preferNativeEmailClient;

        private bool useSsl;

        private bool useCustomAuth;

        private RateLimiter throttle;

        public static ClientConfigurator Instance
        {
            get
            {
                return instance;
            }
        }

        public bool PreferNativeEmailClient
        {
            get
            {
                return preferNativeEmailClient;
            }
        }

        public RateLimiter Throttle
        {
            get
            {
                return throttle;
            }
        }

        public bool UseSsl
        {
            get
            {
                return useSsl;
            }
        }

        public bool UseCustomAuth
        {
            get
            {
                return useCustomAuth;
            }
        }

        /// <summary>
        /// Runs once, before first use of the class, so Instance is never null when read.
        /// </summary>
        static ClientConfigurator()
        {
            log = LogManager.GetLogger(typeof(ClientConfigurator));
            instance = new ClientConfigurator();
        }

        private ClientConfigurator()
        {
            // Starts with a limiter of 0, and Apply never passes 0, so this one stays in place
            // until a config brings a non-zero limit.
            throttle = new RateLimiter(0L);
        }

        public void Apply(EtpConfBean conf, bool applyMaxFileSize = true)
        {
            // Locking keeps two concurrent Apply calls from mixing fields from different configs.
            lock (this)
            {
                preferNativeEmailClient = conf.preferNativeEMailClient;
                // A zero limit keeps the current limiter: applying 5000 and then 0 leaves the 5000
                // limiter in place.
                if (conf.speedLimitInBytesPerSeconds != 0L)
                {
                    log.InfoFormat("Set Upload limit in bytes per seconds to {0}", conf.speedLimitInBytesPerSeconds);
                    throttle = new RateLimiter(conf.speedLimitInBytesPerSeconds);
                }
                useSsl = conf.useSSL;
                useCustomAuth = conf.useCustomAuth;
                // With applyMaxFileSize false, or a maxFileSize of 0, the SyncSession quota is
                // left as it was.
                if (applyMaxFileSize && conf.maxFileSize != 0L)
                {
                    SyncSession.GetInstance().QuotaBytes = conf.maxFileSize;
                }
                CustomizationManager.Instance.ApplyConfig(conf);
            }
        }
    }
}
