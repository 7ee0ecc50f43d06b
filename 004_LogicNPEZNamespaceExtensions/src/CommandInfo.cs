/*
 * Groups the fields for invoking a command, with fMask holding option bits defined by
 * CommandInfoMasks.
 */
namespace LogicNP.EZNamespaceExtensions
{
	using System;

    //-----------------------------------------------------------------------------
    internal struct CommandInfo
    {
        internal uint cbSize;
        /// <summary>
        /// Each CommandInfoMasks member is a single distinct bit, so options combine with | and
        /// None leaves all of them clear.
        /// </summary>
        internal CommandInfoMasks fMask;
        internal IntPtr hwnd;
        internal IntPtr lpVerb;
        internal string lpParameters;
        internal string lpDirectory;
        internal int nShow;
        internal uint dwHotKey;
        internal IntPtr hIcon;
    }

	//-----------------------------------------------------------------------------
	[Flags]
	internal enum CommandInfoMasks : int
	{
		None = 0x00000000,
		HotKey = 0x00000020,
		Icon = 0x00000010,
		FlagNoUi = 0x00000400,
		NoConsole = 0x00008000,
		AsyncOk = 0x00100000
	}
}
