/*
 * Adds and removes one value per type in a machine-wide registry key. Register writes a value
 * named by the type's GUID, with the description as its data, and Unregister deletes that same
 * value. Both methods build the name from the same key path and GUID format string, so the two
 * must stay in step.
 */
using Microsoft.Win32;
using System;

namespace App.Logging
{
    internal static class ComRegistrar
    {
        public static void Register(Type type, string description)
        {
            if (type == null)
            {
                throw new ArgumentNullException(ConfigStrings.GetString(17858));
            }
            if (description == null)
            {
                throw new ArgumentNullException(ConfigStrings.GetString(17867));
            }
            // CreateSubKey opens the key or creates it if it is absent, and writing under
            // LocalMachine normally needs administrative rights.
            using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(ConfigStrings.GetString(17890)))
            {
                if (registryKey == null)
                {
                    throw new ApplicationException(ConfigStrings.GetString(18026));
                }
                registryKey.SetValue(type.GUID.ToString(ConfigStrings.GetString(11950)), description);
            }
        }

        public static void Unregister(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(ConfigStrings.GetString(17858));
            }
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(ConfigStrings.GetString(17890), true))
            {
                if (registryKey != null)
                {
                    // Passing false makes a missing value a no-op, and a missing key is skipped
                    // above, so unregistering twice does not throw.
                    registryKey.DeleteValue(type.GUID.ToString(ConfigStrings.GetString(11950)), false);
                }
            }
        }
    }

    enum TemplateType
    {
        Txt,
        Docx,
        Xlsx,
        Pptx,
        Ngm,
        Nol,
        Md,
        Nbmx
    }
}
