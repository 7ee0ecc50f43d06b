namespace Renlenia.Common
{
    public static class Constants
    {
        /// <summary>
        /// Directory path of the root in the cloud namespace; its children are "/" + name.
        /// </summary>
        public const string ND_ROOT_PATH = "/";

        /// <summary>
        /// The older name of <see cref="ND_ROOT_PATH"/> (016 upload target dialog).
        /// </summary>
        public const string ROOT_PATH = ND_ROOT_PATH;

        /// <summary>
        /// Separator of the cloud namespace paths.
        /// </summary>
        public const string ND_PATH_SEPARATOR = "/";

        // Outlook detection and the add-in's keep-enabled rules (017 OutlookAddIn/AddInHelper). The
        // values are the ones the older AddInHelper (016) writes literally for the same steps: the
        // ProgID tried first, the per-user Office key whose numeric subkeys give the version, the
        // CurVer key whose default value ends in the release, the per-version Office key, the key
        // whose add-in rule is set to 1 (AddInList) and the one whose values are cleared
        // (Outlook\Resiliency), the per-user add-ins key and LoadBehavior (3 = load at startup).
        // The add-in's name is that of its key under Outlook\Addins (AddInHelper's manifest key,
        // SyvoNor RegistryUtils), not its DLL's.

        /// <summary>Version-independent ProgID of Outlook.</summary>
        public const string OUTLOOK_PROG_ID_14X = "Outlook.Application";

        /// <summary>Prefix of a versioned ProgID; the major version follows ("Outlook.Application.16").</summary>
        public const string OUTLOOK_PROG_ID_DOT = OUTLOOK_PROG_ID_14X + ".";

        /// <summary>HKCU key whose numeric subkeys ("15.0", "16.0") are the installed Office versions.</summary>
        public const string OFFICE_PATH_14X = @"Software\Microsoft\Office";

        /// <summary>HKCR key whose default value is the current versioned ProgID.</summary>
        public const string OUTLOOK_REGISTRY_NAME_Application = @"\Outlook.Application\CurVer";

        /// <summary>HKCU key of one Office version; {0} is the major version.</summary>
        public const string OFFICE_PATH_153X = OFFICE_PATH_14X + @"\{0}.0";

        /// <summary>Under the version key: the add-in list where the add-in is set to be always enabled.</summary>
        public const string RESILIENCY_REGISTRY_PATH = "AddInList";

        /// <summary>Under the version key: Outlook's resiliency key, whose disable entries are cleared.</summary>
        public const string DISABLELIST_REGISTRY_PATH = @"Outlook\Resiliency";

        /// <summary>HKCU key holding one subkey per Outlook add-in.</summary>
        public const string OFFICE_HKCU_PATH = OFFICE_PATH_14X + @"\Outlook\Addins";

        /// <summary>The add-in's subkey under <see cref="OFFICE_HKCU_PATH"/>, and its name in the add-in list.</summary>
        public const string OUTLOOK_ADDIN_NAME = "Renlenia Outlook Add-In";

        /// <summary>Value under the add-in's key that tells Outlook when to load it.</summary>
        public const string MIN_OVERRIDE_KEY = "LoadBehavior";
    }
}
