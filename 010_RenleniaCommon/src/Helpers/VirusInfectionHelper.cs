using System;
using System.IO;

namespace Renlenia.Common.Helpers
{
    public static class VirusInfectionHelper
    {
        /// <summary>Win32 ERROR_VIRUS_INFECTED (225) as an HRESULT.</summary>
        private const int HRESULT_VIRUS_INFECTED = unchecked((int)0x800700E1);

        /// <summary>Win32 ERROR_VIRUS_DELETED (226) as an HRESULT.</summary>
        private const int HRESULT_VIRUS_DELETED = unchecked((int)0x800700E2);

        /// <summary>
        /// True when opening the file is refused because an antivirus flagged or removed it.
        /// Other failures, and a file that opens, give false.
        /// </summary>
        public static bool PossiblyInfectedByVirus(string absolutePath)
        {
            try
            {
                using (new FileStream(absolutePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                }
                return false;
            }
            catch (IOException e)
            {
                return e.HResult == HRESULT_VIRUS_INFECTED || e.HResult == HRESULT_VIRUS_DELETED;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
