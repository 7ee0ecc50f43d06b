using SolsaTec.Badge.Common;

namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Common
{
    /// <summary>A running Office application: its kind and its automation object.</summary>
    public sealed class OfficeApp
    {
        public OfficeApp(AppType appType, object application)
        {
            AppType = appType;
            Application = application;
        }

        public AppType AppType { get; }

        public object Application { get; }
    }
}
