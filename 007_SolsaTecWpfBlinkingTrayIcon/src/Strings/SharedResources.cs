using System.Globalization;
using System.Resources;

namespace SolsaTec.Wpf.BlinkingTrayIcon.Strings
{
    /// <summary>
    /// The helper's string table (Strings/SharedResources.resx), handed to the I18nManager.
    /// </summary>
    public class SharedResources
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager =>
            resourceManager ??= new ResourceManager("SolsaTec.Wpf.BlinkingTrayIcon.Strings.SharedResources", typeof(SharedResources).Assembly);

        public static CultureInfo Culture { get; set; }
    }
}
