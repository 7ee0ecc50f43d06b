/*
 * Names the kind of dialog in use.
 */
namespace LogicNP.EZNamespaceExtensions
{
	//-----------------------------------------------------------------------------
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum CommonDialogType
	{
		/// <summary>
		/// OpenDialog is 0, which is the enum's default value, and Open below is an alias with the
		/// same value.
		/// </summary>
		OpenDialog,
		SaveDialog,
		Unknown,
		NotACommonDialog,
		UnknownCommonDialog,

		/// <summary>The name the extension (013) uses for OpenDialog.</summary>
		Open = OpenDialog
	}
}
