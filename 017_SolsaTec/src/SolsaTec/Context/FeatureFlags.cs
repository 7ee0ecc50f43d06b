using System;
using System.Configuration;

namespace Downstream
{
    /// <summary>
    /// Switches of the build, read from the client's app settings: IsDisabled turns the optional
    /// online features off (telemetry, activity reports, the proxy resolver, flag refreshes);
    /// IsTestBuild marks a build meant for a test server.
    /// </summary>
    internal static class FeatureFlags
    {
        internal static bool IsDisabled => ReadSetting("feature_flags_disabled");

        internal static bool IsTestBuild => ReadSetting("test_build");

        private static bool ReadSetting(string key)
        {
            return bool.TryParse(ConfigurationManager.AppSettings[key], out var value) && value;
        }
    }
}
