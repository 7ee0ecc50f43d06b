using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Adds the root certificate shipped beside the client to the machine's trusted roots (old
    /// Windows versions lack the root the server's certificate chains to).
    /// </summary>
    public static class CertUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CertUtils));

        private const string ROOT_CA_FILE = "rootca.cer";

        public static bool InstallRootCA()
        {
            string path = Path.Combine(DirectoryUtils.RENLENIA_INSTALL_DIR, ROOT_CA_FILE);
            try
            {
                if (!File.Exists(path))
                {
                    Log.Warn("Root certificate is missing: " + path);
                    return false;
                }
                var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    store.Add(new X509Certificate2(path));
                }
                finally
                {
                    store.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to install the root certificate", e);
                return false;
            }
        }
    }
}
