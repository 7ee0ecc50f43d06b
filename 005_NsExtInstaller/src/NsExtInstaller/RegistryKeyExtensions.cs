using System;
using Microsoft.Win32;

namespace NsExtInstaller
{
    public static class RegistryKeyExtensions
    {
        /// <summary>
        /// Copies all the data values and all the subkeys from one registry key to another
        /// </summary>
        /// <param name="sourceKey">The source key</param>
        /// <param name="targetKeyGetter">
        ///     The function expects the new key name in the first parameter and returns the target key.
        ///     This key will be disposed after the value copying.
        /// </param>
        /// <param name="fallback">The fallback action for exception capturing.</param>
        public static void CopyToRecursively(this RegistryKey sourceKey, Func<string, RegistryKey> targetKeyGetter, Action<Exception> fallback)
        {
            try
            {
                sourceKey.ForEach(source =>
                {
                    var target = targetKeyGetter(source.Name);
                    try
                    {
                        source.CopyValuesTo(target);
                    }
                    finally
                    {
                        target?.Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                fallback?.Invoke(e);
            }
        }

        /// <summary>
        /// Applies an action on the registry key and all of its sub child keys.
        /// </summary>
        public static void ForEach(this RegistryKey node, Action<RegistryKey> callback)
        {
            if (node == null)
                return;

            callback?.Invoke(node);

            foreach (var childKeyName in node.GetSubKeyNames())
                using (var childKey = node.OpenSubKey(childKeyName))
                    childKey.ForEach(callback);
        }

        /// <summary>
        /// Copies all the data values from one registry key to another.
        /// </summary>
        public static void CopyValuesTo(this RegistryKey sourceNode, RegistryKey targetNode)
        {
            foreach (var valueName in sourceNode.GetValueNames())
            {
                var value = sourceNode.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                var valueKind = sourceNode.GetValueKind(valueName);
                targetNode.SetValue(valueName, value, valueKind);
            }
        }
    }
}
