using SolsaTec.Badge.Common;

namespace SolsaTec.Badge.Plugins.WpsOffice.Products
{
    /// <summary>The running WPS application of a kind, found through its windows; null when none runs.</summary>
    internal static class WpsAppLookup
    {
        public static T TryGetApp<T>(AppType appType) where T : class
        {
            switch (appType)
            {
                case AppType.Word:
                    return WpsHelper.GetActiveWordAppInfo()?.Application as T;
                case AppType.Excel:
                    return WpsHelper.GetActiveExcelAppInfo()?.Application as T;
                case AppType.PowerPoint:
                    return WpsHelper.GetActivePowerPointAppInfo()?.Application as T;
                default:
                    return null;
            }
        }
    }

    public partial class WpsPowerPointApp
    {
        private static T TryGetApp<T>(AppType appType) where T : class => WpsAppLookup.TryGetApp<T>(appType);
    }

    public partial class WpsExcelApp
    {
        private static Microsoft.Office.Interop.Excel.Application GetExcelApplication() =>
            WpsAppLookup.TryGetApp<Microsoft.Office.Interop.Excel.Application>(AppType.Excel);
    }
}
