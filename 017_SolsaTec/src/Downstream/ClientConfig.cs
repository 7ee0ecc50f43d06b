/*
 * Holds one shared set of client settings that Apply fills from the server's EtpConfBean and the
 * rest of the client reads through getters. Apply runs under a lock on the instance. It copies the
 * e-mail, SSL and custom-auth flags and replaces the rate limiter only for a nonzero speed limit.
 * It can push a nonzero max file size into the user session, then loads the network customization
 * and copies the three SSO URIs.
 */
using log4net;
using SolsaTec.Helpers;
using System;

namespace Downstream;

/// <summary>
/// Holds the client settings applied from the server's etp configuration.
/// </summary>
internal class ClientConfig
{
    private static readonly ILog log = LogManager.GetLogger(typeof(ClientConfig));

    /// <summary>
    /// Created eagerly when the class is first used, and the constructor is private, so Instance is
    /// the only ClientConfig there is.
    /// </summary>
    private static readonly ClientConfig defaultInstance = new();

    private bool preferNativeEMailClient;
    private bool sslEnabled;
    private bool useCustomAuth;
    private RateLimiter shaper;
    private string ssoAuthUri;
    private string ssoAuthCodeUri;
    private string ssoAppSigninUri;

    private ClientConfig()
    {
        // A limit of 0 is the starting limiter, and it stays in use until Apply sees a nonzero
        // speed limit.
        this.shaper = new RateLimiter(0);
    }

    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static ClientConfig Instance
    {
        get { return defaultInstance; }
    }

    public bool PreferNativeEmailClient
    {
        get { return this.preferNativeEMailClient; }
    }

    public RateLimiter SpeedLimit
    {
        get { return this.shaper; }
    }

    public bool UseSsl
    {
        get { return this.sslEnabled; }
    }

    public bool UseCustomAuth
    {
        get { return this.useCustomAuth; }
    }

    public string SSOAuthUri
    {
        get { return this.ssoAuthUri; }
        private set { this.ssoAuthUri = value; }
    }

    public string SSOAuthCodeUri
    {
        get { return this.ssoAuthCodeUri; }
        private set { this.ssoAuthCodeUri = value; }
    }

    public string SSOAppSigninUri
    {
        get { return this.ssoAppSigninUri; }
        private set { this.ssoAppSigninUri = value; }
    }

    public bool HasSsoConfig
    {
        // True only when all three SSO URIs are non-null and non-empty; one missing URI makes the
        // whole SSO setup count as absent.
        get { return !string.IsNullOrEmpty(this.SSOAuthUri) && !string.IsNullOrEmpty(this.SSOAuthCodeUri) && !string.IsNullOrEmpty(this.SSOAppSigninUri); }
    }

    public void Apply(EtpConfBean etpconf, bool shouldResetMaxFileSize = true)
    {
        // Locking on the instance means two concurrent Apply calls run one after another rather
        // than mixing fields from two configurations.
        lock (this)
        {
            this.preferNativeEMailClient = etpconf.preferNativeEMailClient;

            // A zero limit leaves the current limiter untouched, so a config with 0 after one with
            // 5000 keeps the 5000 B/s limiter.
            if (etpconf.speedLimitInBytesPerSeconds != 0)
            {
                log.InfoFormat("Speed limitation detected: {0} Byte(s)/s.", etpconf.speedLimitInBytesPerSeconds);
                this.shaper = new RateLimiter(etpconf.speedLimitInBytesPerSeconds);
            }

            this.sslEnabled = etpconf.useSSL;
            this.useCustomAuth = etpconf.useCustomAuth;
            // When the caller passes false, or the config's value is 0, the session keeps whatever
            // max file size it already had.
            if (shouldResetMaxFileSize)
            {
                if (etpconf.maxFileSize != 0)
                {
                    UserSession.GetInstance().MaxFileSize = etpconf.maxFileSize;
                }
            }

            var helper = NetworkConfigurator.Instance;
            helper.LoadCustomizationJson(etpconf);
            this.SSOAuthUri = etpconf.SSOAuthUri;
            this.SSOAuthCodeUri = etpconf.SSOAuthCodeUri;
            this.SSOAppSigninUri = etpconf.SSOAppSigninUri;
        }
    }
}
