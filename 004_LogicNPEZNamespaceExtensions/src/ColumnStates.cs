/*
 * Column flags: a type code in the low four bits, option bits above.
 */
namespace LogicNP.EZNamespaceExtensions
{
	//-----------------------------------------------------------------------------
	[System.Flags]
	public enum ColumnStates : int
	{
	    None = 0,

        TypeStr = 0x0001,
        TypeInt = 0x0002,
        TypeDate = 0x0003,
        /// <summary>
        /// Mask with this and compare, because TypeDate (3) also passes bit tests for TypeStr and
        /// TypeInt.
        /// </summary>
        TypeMask = 0x000F,

        OnByDefault = 0x0010,
        Slow = 0x0020,
        Extended = 0x0040,
        SecondaryUi = 0x0080,
        Hidden = 0x0100,
        PreferVarCmp = 0x0200,
	}
}
