/*
 * Holds the fixed set of cultures available: en-US and zh-CN.
 */
using System.Globalization;

namespace SolsaTec.Wpf.Languages;

public static class LanguageCulture
{
    public static CultureInfo[] AvailableCultureInfos = new CultureInfo[] { new("en-US"), new("zh-CN") };
}
