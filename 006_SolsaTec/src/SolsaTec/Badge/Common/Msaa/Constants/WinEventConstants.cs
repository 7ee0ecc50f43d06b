using System;

namespace SolsaTec.Badge.Common.Msaa.Constants
{
    /// <summary>
    /// Values mirror the Win32 WinEvent codes and are uint because the hook APIs take event ids as
    /// DWORD.
    /// </summary>
    public static class WinEventConstants
    {
        // hook flags
        public const uint WinEventOutOfContext = 0x0000;
        /// <summary>
        /// OutOfContext is zero, so it just means not InContext; the skip flags are bits to OR with
        /// either mode.
        /// </summary>
        public const uint WinEventSkipOwnThread = 0x0001;
        public const uint WinEventSkipOwnProcess = 0x0002;
        public const uint WinEventInContext = 0x0004;

        // WinEvents - Event Constants
        // Range of WinEvents supported across all platforms. ranges reserved for individual
        // platforms are documented below.
        // Clients should be aware that new WinEvents defined in the future may be triggered
        // by a client application or server application. Clients should ignore events
        // that they do not understand.
        // The reserved WinEvent_Max is the largest possible value for a WinEvent. Used
        // by clients in calls to window hooks and when registering for notifications.
        // Range 0x00000001 - 0x7fffffff System-level events

        public const uint EventMin = 0x00000001;
        /// <summary>
        /// Hooking the whole EventMin to EventMax range delivers every event, so the callback must
        /// filter by event id itself.
        /// </summary>
        public const uint EventMax = 0x7FFFFFFF;

        // Range 0x00000001 - 0x000000FF is for general WinEvents that apply accross
        // all platforms. The following subranges are for WinEvents that are specific
        // to individual platforms.
        //   Platform             Subrange
        //   ========             ===============
        //   Windows NT, Win9x    0x00000001 - 0x000000FF
        public const uint EventSystemSound = 0x00000001;
        public const uint EventSystemAlert = 0x00000002;
        public const uint EventSystemForeground = 0x00000003;
        public const uint EventSystemMenuStart = 0x00000004;
        public const uint EventSystemMenuEnd = 0x00000005;
        public const uint EventSystemMenuPopupStart = 0x00000006;
        public const uint EventSystemMenuPopupEnd = 0x00000007;
        public const uint EventSystemCaptureStart = 0x00000008;
        public const uint EventSystemCaptureEnd = 0x00000009;
        public const uint EventSystemMoveSizeStart = 0x0000000A;
        public const uint EventSystemMoveSizeEnd = 0x0000000B;
        public const uint EventSystemContextHelpStart = 0x0000000C;
        public const uint EventSystemContextHelpEnd = 0x0000000D;
        public const uint EventSystemDragDropStart = 0x0000000E;
        public const uint EventSystemDragDropEnd = 0x0000000F;
        public const uint EventSystemDialogStart = 0x00000010;
        public const uint EventSystemDialogEnd = 0x00000011;
        public const uint EventSystemScrollingStart = 0x00000012;
        public const uint EventSystemScrollingEnd = 0x00000013;
        public const uint EventSystemSwitchStart = 0x00000014;
        public const uint EventSystemSwitchEnd = 0x00000015;
        public const uint EventSystemMinimizeStart = 0x00000016;
        public const uint EventSystemMinimizeEnd = 0x00000017;

        /// <summary>
        /// Codes 0x18 to 0x1F are not defined here; this value is not the next one after
        /// MinimizeEnd.
        /// </summary>
        public const uint EventSystemDesktopSwitch = 0x00000020;

        /// <summary>
        /// EventSystemEnd only bounds the system subrange and is never raised as an event.
        /// </summary>
        public const uint EventSystemEnd = 0x000000FF;
        //  Range 0x00000100 - 0x000001FF is reserved for WinEvents defined by OEMs.
        public const uint EventOemDefinedStart = 0x00000101;
        public const uint EventOemDefinedEnd = 0x000001FF;
        //  Range 0x00004E20 - 0x00004EFF is reserved for UI Automation events.
        public const uint EventUiaEventIdStart = 0x00004E20;
        public const uint EventUiaEventIdEnd = 0x00004EFF;
        //  Range 0x00007530 - 0x000075FF is reserved for UI Automation property-changed events.
        public const uint EventUiaPropIdStart = 0x00007530;
        public const uint EventUiaPropIdEnd = 0x000075FF;

        // Range 0x00004001 - 0x000040FF is reserved for Console winevents.
        public const uint EventConsoleCaret = 0x4001;
        public const uint EventConsoleUpdateRegion = 0x4002;
        public const uint EventConsoleUpdateSimple = 0x4003;
        public const uint EventConsoleUpdateScroll = 0x4004;
        public const uint EventConsoleLayout = 0x4005;
        public const uint EventConsoleStartApplication = 0x4006;
        public const uint EventConsoleEndApplication = 0x4007;
        /// <summary>
        /// EventConsoleEnd only bounds the console subrange.
        /// </summary>
        public const uint EventConsoleEnd = 0x40FF;
        //  Range 0x00008000 - 0x000080FF is reserved for Standard Cross-Platform(pre-Longhorn corp timeframe) WinEvents. Parameter MEANINGS are defined by the client.
        //  Object Event codes. Use to index into the corresponding Text Name and Hexadecimal Values tables when debugging.
        public const uint EventObjectCreate = 0x00008000;
        public const uint EventObjectDestroy = 0x00008001;
        public const uint EventObjectShow = 0x00008002;
        public const uint EventObjectHide = 0x00008003;
        public const uint EventObjectReorder = 0x00008004;
        public const uint EventObjectFocus = 0x00008005;
        public const uint EventObjectSelection = 0x00008006;
        public const uint EventObjectSelectionAdd = 0x00008007;
        public const uint EventObjectSelectionRemove = 0x00008008;
        public const uint EventObjectSelectionWithin = 0x00008009;
        public const uint EventObjectStateChange = 0x0000800A;
        /// <summary>
        /// This fires for every move or resize of any object, the caret included, so handlers for
        /// it run very often and should stay cheap.
        /// </summary>
        public const uint EventObjectLocationChange = 0x0000800B;
        public const uint EventObjectNameChange = 0x0000800C;
        public const uint EventObjectDescriptionChange = 0x0000800D;
        public const uint EventObjectValueChange = 0x0000800E;
        public const uint EventObjectParentChange = 0x0000800F;
        public const uint EventObjectHelpChange = 0x00008010;
        public const uint EventObjectDefactionChange = 0x00008011;
        public const uint EventObjectAcceleratorChange = 0x00008012;
        public const uint EventObjectInvoked = 0x00008013;
        public const uint EventObjectTextSelectionChanged = 0x00008014;
        public const uint EventObjectContentScrolled = 0x00008015;
        /// <summary>
        /// Despite the System prefix, this code sits in the object event range.
        /// </summary>
        public const uint EventSystemArrangementPreview = 0x00008016;
        /// <summary>
        /// EventObjectEnd and EventAiaEnd only bound their ranges; a range test needs both start
        /// and end.
        /// </summary>
        public const uint EventObjectEnd = 0x000080FF;
        //  Range 0x0000A000 - 0x0000AFFF is reserved for Native Win32/Win64(post-Longhorn corp timeframe) WinEvents. Parameter MEANINGS are defined by the client.
        public const uint EventAiaStart = 0x0000A000;
        public const uint EventAiaEnd = 0x0000AFFF;
    }
}
