/*
 * Builds an immutable proxy configuration from config properties in the database and turns it into
 * a Uri or a WebProxy. LoadFromDB reads the enabled flag and, when asked or when enabled, the four
 * connection values. It passes them to the private constructor, which checks their consistency
 * only for an enabled proxy. CreateProxyUri and CreateWebProxy both require an enabled instance,
 * so callers test Enabled first.
 */
using SolsaTec.DAO;
using SyvoNor.Utils;
using System;
using System.Linq;
using System.Net;
namespace SolsaTec.Common
{
    class ProxySetting
    {
        private readonly bool enabled;
        private readonly string address;
        private readonly string port;
        private readonly string userName;
        private readonly string password;

        /// <summary>
        /// loadLastSetting reads the saved connection values even while the proxy is off; with it
        /// false and the proxy off, every string stays empty.
        /// </summary>
        public static ProxySetting LoadFromDB(bool loadLastSetting)
        {
            bool enabled;
            string address = "";
            string port = "";
            string userName = "";
            string password = "";
            Property enabledProp = PropertyDAO.Get(RenleniaDb.Instance, "config", "proxy_enabled");
            // Only the exact, case-sensitive text "true" enables the proxy; a missing row or
            // "True" leaves it off.
            if (enabledProp != null && enabledProp.Value.Equals("true"))
            {
                enabled = true;
            }
            else
            {
                enabled = false;
            }
            if (loadLastSetting || enabled)
            {
                //load saved proxy
                Property addrProp = PropertyDAO.Get(RenleniaDb.Instance, "config", "proxy_address");
                Property portProp = PropertyDAO.Get(RenleniaDb.Instance, "config", "proxy_port");
                Property userProp = PropertyDAO.Get(RenleniaDb.Instance, "config", "proxy_user_name");
                Property passProp = PropertyDAO.Get(RenleniaDb.Instance, "config", "proxy_password");
                // Missing rows and empty values both keep the empty default, so the constructor
                // never gets null from here.
                if (addrProp != null && !String.IsNullOrEmpty(addrProp.Value))
                {
                    address = addrProp.Value;
                }
                if (portProp != null && !String.IsNullOrEmpty(portProp.Value))
                {
                    port = portProp.Value;
                }
                if (userProp != null && !String.IsNullOrEmpty(userProp.Value))
                {
                    userName = userProp.Value;
                }
                if (passProp != null && !String.IsNullOrEmpty(passProp.Value))
                {
                    password = passProp.Value;
                }
            }
            return new ProxySetting(enabled, address, port, userName, password);
        }

        private ProxySetting(bool enabled, string address, string port,
            string userName, string password)
        {
            Preconditions.CheckNotNull(address);
            Preconditions.CheckNotNull(port);
            Preconditions.CheckNotNull(userName);
            Preconditions.CheckNotNull(password);
            // A disabled proxy may hold partial saved data, such as a user name without a
            // password, that would fail these checks once enabled.
            if (enabled)
            {
                Preconditions.CheckArgument(address.Length > 0 && port.Length > 0,
                    "Why the proxy address or port is empty?");
                // Since && binds tighter than ||, this requires the user name and password to be
                // both non-empty or both empty.
                Preconditions.CheckArgument(userName.Length > 0 && password.Length > 0
                    || userName.Length == 0 && password.Length == 0,
                    "Invalid userName: {0}, and password", userName);
            }
            this.enabled = enabled;
            this.address = address;
            this.port = port;
            this.userName = userName;
            this.password = password;
        }

        public Uri CreateProxyUri()
        {
            Preconditions.CheckState(this.enabled);
            string tmp = address + ":" + port;
            if (!tmp.Contains("://"))
            {
                tmp = "http://" + tmp;
            }
            return new Uri(tmp);
        }

        public WebProxy CreateWebProxy()
        {
            Preconditions.CheckState(this.enabled, "The proxy is not enabled");
            // The true argument bypasses the proxy for local addresses.
            WebProxy webProxy = new WebProxy(address + ":" + port, true);
            if (userName.Length > 0 && password.Length > 0)
            {
                // add credentials
                webProxy.Credentials = new NetworkCredential(userName, password);
            }
            return webProxy;
        }

        #region getter setter
        public bool Enabled
        {
            get { return enabled; }
        }
        public string Address
        {
            get { return address; }
        }
        public string Port
        {
            get { return port; }
        }
        public string UserName
        {
            get { return userName; }
        }
        public string Password
        {
            get { return password; }
        }
        #endregion
    }
}
