using System.Globalization;
using System.Resources;

namespace Renlenia.Common.Properties
{
    /// <summary>
    /// Strings of Renlenia.Common, read from the embedded Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Renlenia.Common.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string EmptyData => ResourceManager.GetString("EmptyData", Culture);
    }
}
