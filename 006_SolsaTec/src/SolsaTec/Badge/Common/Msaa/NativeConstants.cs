namespace SolsaTec.Badge.Common.Msaa
{
    /// <summary>
    /// WinEvent numbers and object ids (winuser.h) the event source listens for.
    /// </summary>
    public static class NativeConstants
    {
        public const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
        public const uint EVENT_SYSTEM_MOVESIZESTART = 0x000A;
        public const uint EVENT_SYSTEM_MOVESIZEEND = 0x000B;
        public const uint EVENT_SYSTEM_SCROLLINGSTART = 0x0012;
        public const uint EVENT_SYSTEM_SCROLLINGEND = 0x0013;
        public const uint EVENT_SYSTEM_MINIMIZESTART = 0x0016;
        public const uint EVENT_SYSTEM_MINIMIZEEND = 0x0017;
        public const uint EVENT_OBJECT_SHOW = 0x8002;
        public const uint EVENT_OBJECT_HIDE = 0x8003;
        public const uint EVENT_OBJECT_FOCUS = 0x8005;
        public const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;
        public const uint EVENT_OBJECT_NAMECHANGE = 0x800C;

        public const int OBJID_WINDOW = 0;
        public const int OBJID_CARET = -8;
        public const int CHILDID_SELF = 0;

        public const uint WINEVENT_OUTOFCONTEXT = 0x0000;
        public const uint WINEVENT_SKIPOWNPROCESS = 0x0002;
    }
}
