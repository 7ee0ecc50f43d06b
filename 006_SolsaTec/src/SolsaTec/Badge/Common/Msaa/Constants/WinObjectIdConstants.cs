/*
 * MSAA object identifiers, child identifier and state flags; the negative ObjId values name
 * standard window parts, and ChildIdSelf targets the object itself.
 */
namespace SolsaTec.Badge.Common.Msaa.Constants
{
    public static class WinObjectIdConstants
    {
        public const int ChildIdSelf = 0;
        public const int StateSystemUnavailable = 0x00000001;
        public const int StateSystemFocused = 0x00000004;
        public const int ObjIdCaret = -8;
        public const int ObjIdClient = -4;
        public const int ObjIdMenu = -3;
        public const int ObjIdSysMenu = -1;
        public const int ObjIdWindow = 0x00000000;
    }
}
