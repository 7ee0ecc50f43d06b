namespace Renlenia.RegistryModifier
{
	/// <summary>
	/// Element, attribute and value names of the registry XML file that Extensions reads:
	/// &lt;RegKey Name="HKCU"&gt;&lt;RegKey Name="Software\X" Remove="false" Override="true"&gt;
	/// &lt;Value Name="a" Type="REG_SZ" Default="data" /&gt;&lt;/RegKey&gt;&lt;/RegKey&gt;
	/// </summary>
	public static class RegConstants
	{
		public const string RegKey = "RegKey";
		public const string Value = "Value";
		public const string Name = "Name";
		public const string Type = "Type";
		public const string Default = "Default";
		public const string Remove = "Remove";
		public const string Override = "Override";

		public const string HKLM = "HKLM";
		public const string HKCU = "HKCU";
		public const string HKCR = "HKCR";

		public const string Binary = "REG_BINARY";
		public const string Dword = "REG_DWORD";
		public const string ExpandString = "REG_EXPAND_SZ";
		public const string MultiString = "REG_MULTI_SZ";
		public const string Qword = "REG_QWORD";
		public const string String = "REG_SZ";
	}
}
