using SolsaTec.DAO;

namespace SolsaTec.GUI
{
    /// <summary>
    /// The tray form's older names of the client settings it reads and writes: the system config
    /// table and the keys Property defines for them, so the settings window, the sign-in wizard and
    /// the startup code meet on the same rows. Nothing writes a proxy type; its key keeps its own
    /// name.
    /// </summary>
    internal static class NSPropertyKey
    {
        internal const string RenleniaApp = PropertyDAO.SYSTEM_CONFIG_TABLE;
        internal const string RenleniaApp_LastLaunchedVersion = Property.PROPERTY_KEY_APP_VERSION;
        internal const string RenleniaApp_LanguageId = Property.PROPERTY_KEY_LANGUAGE;
        internal const string RenleniaApp_IsAutoStart = Property.PROPERTY_KEY_AUTOSTART;
        internal const string RenleniaApp_IsPromptAutoStart = Property.PROPERTY_KEY_SHOULD_PROMPT_AUTOSTART;
        internal const string RenleniaApp_ProxyType = "proxy_type";
        internal const string RenleniaApp_ProxyAddress = Property.PROPERTY_KEY_PROXY_ADDRESS;
        internal const string RenleniaApp_ProxyPort = Property.PROPERTY_KEY_PROXY_PORT;
        internal const string RenleniaApp_ProxyUserName = Property.PROPERTY_KEY_PROXY_USER_NAME;
        internal const string RenleniaApp_ProxyPassword = Property.PROPERTY_KEY_PROXY_PASSWORD;
    }
}
