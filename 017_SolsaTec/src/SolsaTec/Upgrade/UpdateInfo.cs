/*
 * Immutable record of the chosen update: target version, download URL, and the temporary directory
 * where the package file is created.
 */
using System;

namespace SolsaTec.Upgrade
{
    public class UpdateInfo
    {
        private readonly Version _version;
        private readonly string _url;
        private readonly string _tmpDir;

        public UpdateInfo(Version version, string url, string tmpDir)
        {
            _version = version;
            _url = url;
            _tmpDir = tmpDir;
        }

        public Version Version => _version;

        public string Url => _url;

        public string TempDir => _tmpDir;
    }
}
