/*
 * Turns an XML description of registry keys and values into a RegistryKeyNode tree, then applies
 * that tree to the Windows registry. ToRegistryKeyNode reads the root element, and BuildNode
 * recurses through nested key and value elements. As it goes, it passes each parent's Remove and
 * Override flags down and substitutes placeholders in value data. RegistryModify opens the hive
 * named by the root node and walks the tree. At each key it handles child keys first, then this
 * key's values, and it disposes the opened key once its subtree is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using SyvoNor.Utils;

namespace Renlenia.RegistryModifier
{
    public static class Extensions
    {
        /// <summary>
        /// Converts an XML element to a RegistryKeyNode object.
        /// </summary>
        /// <param name="root">The XML element to convert.</param>
        /// <returns>The converted RegistryKeyNode object.</returns>
        /// <exception cref="ArgumentNullException">Thrown when a required XML attribute is missing.</exception>
        /// <remarks>
        /// This method recursively converts an XML element and its child elements to a RegistryKeyNode object.
        /// The XML element must follow a specific schema for proper conversion.
        /// </remarks>
        public static RegistryKeyNode ToRegistryKeyNode(this XElement root, IDictionary<string, string> placeholderMap = null)
        {
            // The root's name is used as the hive name by RegistryModify, and its Remove is false,
            // so the hive itself is never deleted and passes no removal down.
            var node = new RegistryKeyNode {Name = root.Attribute(RegConstants.Name)?.Value ?? throw new ArgumentNullException(), Remove = false};
            root.BuildNode(node, placeholderMap);
            return node;
        }

        /// <summary>
        /// 小心这个方法
        /// </summary>
        public static void RegistryModify(this RegistryKeyNode rootNode)
        {
            // Any name other than the three handled hive constants yields null here.
            var hive = rootNode.Name.OpenHive();
            hive.RegistryModify(rootNode);
        }


        private static RegistryValueKind ValueType(this string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                // A present but empty type attribute maps to None, and any unrecognised text maps
                // to Unknown; a missing attribute throws in BuildNode before reaching here.
                return RegistryValueKind.None;
            }

            switch (type)
            {
                case RegConstants.Binary:
                    return RegistryValueKind.Binary;
                case RegConstants.Dword:
                    return RegistryValueKind.DWord;
                case RegConstants.ExpandString:
                    return RegistryValueKind.ExpandString;
                case RegConstants.MultiString:
                    return RegistryValueKind.MultiString;
                case RegConstants.Qword:
                    return RegistryValueKind.QWord;
                case RegConstants.String:
                    return RegistryValueKind.String;
                default:
                    return RegistryValueKind.Unknown;
            }
        }

        private static RegistryKey OpenHive(this string hive)
        {
            RegistryHive? hk;
            switch (hive)
            {
                case RegConstants.HKLM:
                    hk = RegistryHive.LocalMachine;
                    break;
                case RegConstants.HKCU:
                    hk = RegistryHive.CurrentUser;
                    break;
                case RegConstants.HKCR:
                    hk = RegistryHive.ClassesRoot;
                    break;
                default:
                    return null;
            }

            // The 64-bit view is chosen whenever the OS is 64-bit or ARM64, even from a 32-bit
            // process, so access is not redirected to the 32-bit view.
            return RegistryKey.OpenBaseKey(hk.Value, Environment.Is64BitOperatingSystem || WinPlatformUtils.IsArm64Platform() ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        private static void BuildNode(this XContainer root, RegistryKeyNode rootNode, IDictionary<string, string> placeholderMap)
        {
            foreach (var subKey in root.Elements(RegConstants.RegKey))
            {
                // Flags are ORed with the parent's, so under a removed or overridden key every
                // descendant key and value is removed or overridden too.
                var childNode = new RegistryKeyNode {Parent = rootNode, Name = subKey.Attribute(RegConstants.Name)?.Value ?? throw new ArgumentNullException(), Remove = subKey.IsRemove(rootNode.Remove), Override = subKey.IsOverride(rootNode.Override)};
                rootNode.Children.Add(childNode);
                subKey.BuildNode(childNode, placeholderMap);
            }

            foreach (var node in root.Elements(RegConstants.Value))
            {
                var val = node.Attribute(RegConstants.Default)?.Value;
                // Each map pair is replaced in turn, in enumeration order, e.g. "%D%\bin" with
                // {"%D%" -> "C:\x"} gives "C:\x\bin"; a missing Default attribute gives an empty
                // string.
                var data = val != null ? placeholderMap != null ? placeholderMap.Aggregate(val, (current, keyValuePair) => current.Replace(keyValuePair.Key, keyValuePair.Value)) : val : string.Empty;
                rootNode.Values.Add(new RegistryValueNode
                {
                    Name = node.Attribute(RegConstants.Name)?.Value,
                    Type = (node.Attribute(RegConstants.Type) ?? throw new ArgumentNullException()).Value.ValueType(),
                    Data = data,
                    Remove = node.IsRemove(rootNode.Remove),
                    Override = node.IsOverride(rootNode.Override)
                });
            }
        }


        private static bool IsOverride(this XElement root, bool parentOverride) { return root.WhetherApply(RegConstants.Override, parentOverride); }


        private static bool IsRemove(this XElement root, bool parentRemove) { return root.WhetherApply(RegConstants.Remove, parentRemove); }

        private static bool WhetherApply(this XElement root,

            string attrName, bool whetherApply)
        {
            var attr = root.Attribute(attrName)?.Value;
            if (whetherApply) return true;
            // A true parent flag returns before the attribute counts, so a child cannot switch it
            // off; otherwise bool.Parse throws FormatException on text other than true or false.
            return !string.IsNullOrEmpty(attr) && bool.Parse(attr);
        }

        private static void RegistryModify(this RegistryKey hive, RegistryKeyNode node)
        {
            // Child keys are processed inside the try, so this key is disposed only after its
            // whole subtree is done.
            var use = hive;
            try
            {
                hive.DeleteRegSubKey(node);
                hive.SetRegValue(node);
            }
            finally
            {
                use?.Dispose();
            }
        }

        private static void DeleteRegSubKey(this RegistryKey hive, RegistryKeyNode node)
        {
            foreach (var child in node.Children)
            {
                if (child.Remove)
                {
                    // Passing false makes an already absent key a no-op instead of an exception.
                    hive.DeleteSubKeyTree(child.Name, false);
                }

                else if (child.Override || hive.OpenSubKey(child.Name, true) == null)
                {
                    // An existing key is revisited only with Override; without it, the key and its
                    // whole subtree are left untouched. The key from CreateSubKey is disposed by
                    // the recursive call.
                    hive.CreateSubKey(child.Name).RegistryModify(child);
                }
            }
        }

        private static void SetRegValue(this RegistryKey hive, RegistryKeyNode node)
        {
            foreach (var value in node.Values)
            {
                if (value.Remove)
                {
                    if (!value.Override)
                    {
                        // Without Override a value is deleted only when its current data, as text,
                        // equals Data; a missing value reads as null and is kept.
                        if (!(hive.GetValue(value.Name)?.ToString() == value.Data))
                            continue;
                    }

                    hive.DeleteValue(value.Name, false);
                }
                else
                {
                    if (!value.Override)
                    {
                        // Without Override an existing value is never overwritten; only missing
                        // values are written.
                        if (hive.GetValue(value.Name) != null)
                            continue;
                    }

                    // Data is kept as text: binary data is read as hex digits ("0a1b") and a
                    // multi-string's strings as separated by \0, as reg.exe takes them; SetValue
                    // converts the text of the other types, and Unknown or None depends on that.
                    var data = value.Type == RegistryValueKind.Binary
                        ? Enumerable.Range(0, value.Data.Length / 2).Select(i => Convert.ToByte(value.Data.Substring(i * 2, 2), 16)).ToArray()
                        : value.Type == RegistryValueKind.MultiString ? value.Data.Split(new[] { @"\0" }, StringSplitOptions.None) : (object)value.Data;
                    // An odd number of hex digits drops the last one: "0a1" has Length / 2 = 1, so
                    // only 0x0A is written.
                    hive.SetValue(value.Name, data, value.Type);
                }
            }
        }
    }
}
