using System;
using System.IO;
using System.Net;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace SolsaTec.Upgrade
{
    public static partial class PrimitiveMethods
    {
        /// <summary>
        /// Downloads an update package. <paramref name="target"/> is the package file, or a folder
        /// that receives it under the URL's file name. False (logged) when the download fails; a
        /// partly written file is removed.
        /// </summary>
        public static bool DownloadUpgradeFile(string url, string target)
        {
            string outputFile = Directory.Exists(target)
                ? Path.Combine(target, Path.GetFileName(new Uri(url).AbsolutePath))
                : target;
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.DownloadFile(url, outputFile);
                }
                s_logger.Info("Downloaded upgrade package " + url + " to " + outputFile);
                return true;
            }
            catch (Exception e) when (e is WebException || e is IOException || e is UriFormatException)
            {
                s_logger.Warn("Failed to download upgrade package " + url, e);
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
                return false;
            }
        }
    }
}
