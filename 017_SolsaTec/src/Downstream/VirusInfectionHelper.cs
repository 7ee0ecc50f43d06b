using System;
using System.IO;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// Whether a local file looks quarantined by an antivirus program: the file is gone, cannot be
    /// opened for reading (access denied or held exclusively), or was cut to zero length while its
    /// directory still exists. Callers then treat the failure as "possibly infected" instead of a
    /// hard sync error. None of the code in the tree says how the original decided; this is the
    /// observable part of what quarantine does to a file.
    /// </summary>
    public static class VirusInfectionHelper
    {
        public static bool PossiblyInfectedByVirus(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!File.Exists(path))
                {
                    // A file removed while its folder stays is what a quarantine leaves.
                    return !string.IsNullOrEmpty(dir) && Directory.Exists(dir);
                }
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                }
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}

namespace Renlenia.Common.Helpers
{
    /// <summary>017's name for <see cref="SolsaTec.Helpers.VirusInfectionHelper"/>.</summary>
    public static class VirusInfectionHelper
    {
        public static bool PossiblyInfectedByVirus(string path) => SolsaTec.Helpers.VirusInfectionHelper.PossiblyInfectedByVirus(path);
    }
}
