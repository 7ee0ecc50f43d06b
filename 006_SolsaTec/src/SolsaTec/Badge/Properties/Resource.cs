using System.Globalization;
using System.Resources;

namespace SolsaTec.Badge.Properties
{
    /// <summary>
    /// The badge's string table (Properties/Resource.resx), handed to the I18nManager; UiStrings
    /// names its entries.
    /// </summary>
    public class Resource
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager =>
            resourceManager ??= new ResourceManager("SolsaTec.Badge.Properties.Resource", typeof(Resource).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string ErrorMesage_FailToOnlineEdit => ResourceManager.GetString(nameof(ErrorMesage_FailToOnlineEdit), Culture);
    }
}
