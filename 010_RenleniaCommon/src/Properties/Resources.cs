using System.Globalization;
using System.Resources;

namespace Renlenia.Common.Properties
{
    /// <summary>
    /// Strings of Renlenia.Common, read from the embedded Resources.resx (public: HashAlgorithms,
    /// compiled into the client, reads them too).
    /// </summary>
    public static class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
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

        public static CultureInfo Culture { get; set; }

        public static string EmptyData => ResourceManager.GetString("EmptyData", Culture);
    }
}
