/*
 * Implements the shell's IExplorerCommand for a single context-menu sub-entry. Title, tooltip,
 * icon, state, flags and canonical name all come from the SubCommandItem passed in at
 * construction. Invoke turns the selected shell items into long file-system paths and sends them
 * with the item's command code through ExplorerCommandPipeClient. Resolving .lnk files depends on
 * ThemeMonitor.Instance.LastPath, and the icon choice depends on its background check. These
 * entries are leaves, so EnumSubCommands yields nothing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SyvoNor.Utils;
using Renlenia.COMLocalServer;
using Renlenia.COMLocalServer.NamedPipe;
using Renlenia.Common.Helpers;
using ShellIntegration;

using EXPCMDFLAGS = Renlenia.COMLocalServer.Interop.EXPCMDFLAGS;
using EXPCMDSTATE = Renlenia.COMLocalServer.Interop.EXPCMDSTATE;
using SIGDN = Renlenia.COMLocalServer.Interop.SIGDN;
using IShellItemArray = Renlenia.COMLocalServer.Interop.IShellItemArray;
using IExplorerCommand = Renlenia.COMLocalServer.Interop.IExplorerCommand;
using IEnumExplorerCommand = Renlenia.COMLocalServer.Interop.IEnumExplorerCommand;

namespace Renlenia.COMLocalServer.ShellServices.ContextMenu
{
    /// <summary>
    /// Concrete type that SubCommandEnumerator creates for every entry it hands out; it adds
    /// nothing to the base.
    /// </summary>
    public class ExplorerSubCommand : ExplorerSubCommandBase
    {
        public ExplorerSubCommand(SubCommandItem cmdItem) : base(cmdItem) { }
    }

    [ComVisible(true)]
    [Guid("52B2F729-2646-44B8-8173-7B83D82E91F3")]
    public abstract class ExplorerSubCommandBase : Interop.IExplorerCommand
    {
        /// <summary>
        /// DLL that GetIcon names as the icon resource, in the form "path,index"; it sits in the
        /// application's base directory.
        /// </summary>
        public static readonly string RenleniaShellExt = Pri.LongPath.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, COMDefine.COMServerDll);
        /// <summary>
        /// Single-item command codes are paired with _MULTI codes that Invoke sends instead when
        /// several items are selected.
        /// </summary>
        private const byte CMD_ALWAYS_KEEP_ON_DEVICE = 43;
        private const byte CMD_ALWAYS_KEEP_ON_DEVICE_MULTI = 44;
        private const byte CMD_FREE_UP_SPACE = 48;
        private const byte CMD_FREE_UP_SPACE_MULTI = 49;
        private const string CMD_DELIMITER = "\r\n";
        private const string LNK_EXT = ".lnk";
        /// <summary>
        /// Added to the icon index when the background is not white, selecting a second set of
        /// icons.
        /// </summary>
        private const uint EXTERN_MENU_EXTEND_VALUE = 1000;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        /// <summary>
        /// Attribute bit checked in Invoke to leave pinned files out of a multi-item
        /// always-keep-on-device request.
        /// </summary>
        private const int FILE_ATTRIBUTE_PINNED = 0x80000;

        /// <summary>
        /// Every answer given to the shell is read from here, so changes to its Title, Flags or
        /// State show up on the next query.
        /// </summary>
        protected SubCommandItem CmdItem;

        protected ExplorerSubCommandBase(SubCommandItem cmdItem)
        {
            this.CmdItem = cmdItem;
        }

        public int GetTitle(IShellItemArray psiItemArray,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszName)
        {
            ppszName = CmdItem.Title;
            return User32.S_OK;
        }

        public int GetIcon(IShellItemArray psiItemArray,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszIcon)
        {
            // A null icon number yields an empty string and E_NOTIMPL rather than S_OK.
            var iconNumber = CmdItem.IconNumber;

            if (iconNumber == null)
            {
                ppszIcon = string.Empty;
                return E_NOTIMPL;
            }

            iconNumber = CmdItem.IconNumber;

            // Example: IconNumber 3 on a non-white background becomes 1003, giving "<dll
            // path>,1003".
            if (!ThemeMonitor.Instance.BackgroundIsWhite)
            {
                iconNumber = iconNumber + EXTERN_MENU_EXTEND_VALUE;
            }

            ppszIcon = string.Format("{0},{1}", RenleniaShellExt, iconNumber);
            return User32.S_OK;
        }

        public int GetToolTip(IShellItemArray psiItemArray,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszInfotip)
        {
            ppszInfotip = CmdItem.ToolTip;
            return User32.S_OK;
        }

        public int GetCanonicalName(out Guid pguidCommandName)
        {
            pguidCommandName = CmdItem.CanonicalName;
            return User32.S_OK;
        }

        public int GetState(IShellItemArray psiItemArray,
            [MarshalAs(UnmanagedType.Bool)] bool fOkToBeSlow,
            out EXPCMDSTATE pCmdState)
        {
            // Without a selection the entry is reported as hidden, whatever State the item holds.
            if (psiItemArray == null)
            {
                pCmdState = EXPCMDSTATE.ECS_HIDDEN;
                return User32.S_OK;
            }
            pCmdState = CmdItem.State;
            return User32.S_OK;
        }

        public int Invoke(IShellItemArray psiItemArray, IBindCtx pbc)
        {
            // A null selection fails; a null command code succeeds without sending anything.
            if (psiItemArray == null)
                return User32.E_FAIL;

            if (CmdItem.CommandCode == null)
                return User32.S_OK;

            string[] items = ConvertShellItemArray(psiItemArray);

            // Multiple items are joined with CRLF into one message; only always-keep-on-device and
            // free-up-space support this, and other codes send nothing yet still return S_OK.
            if (items.Length > 1)
            {
                var files = new List<string>();
                if (CmdItem.CommandCode.Value == CMD_ALWAYS_KEEP_ON_DEVICE)
                {
                    // When the item is checked every file is sent; otherwise files carrying
                    // the pinned attribute are left out.
                    if (CmdItem.State == (EXPCMDSTATE.ECS_CHECKBOX | EXPCMDSTATE.ECS_CHECKED))
                    {
                        files.AddRange(items);
                    }
                    else
                    {
                        // Only files whose attributes lack FILE_ATTRIBUTE_PINNED are kept in the
                        // message.
                        files.AddRange(items.Where(itm => ((int)Pri.LongPath.File.GetAttributes(itm) & FILE_ATTRIBUTE_PINNED) == 0));
                    }

                    ExplorerCommandPipeClient.Instance.SendCommand(CMD_ALWAYS_KEEP_ON_DEVICE_MULTI, string.Join(CMD_DELIMITER, files));
                }
                else if (CmdItem.CommandCode.Value == CMD_FREE_UP_SPACE)
                {
                    files.AddRange(items);

                    ExplorerCommandPipeClient.Instance.SendCommand(CMD_FREE_UP_SPACE_MULTI, string.Join(CMD_DELIMITER, files));
                }
                return User32.S_OK;
            }
            else
            {
                // Returns E_FAIL when the selection converts to no paths or when SendCommand
                // reports false.
                if (items.Any())
                {
                    if (ExplorerCommandPipeClient.Instance.SendCommand(CmdItem.CommandCode.Value, items.First()))
                    {
                        return User32.S_OK;
                    }
                }
            }
            return User32.E_FAIL;
        }

        public int GetFlags(out EXPCMDFLAGS pFlags)
        {
            pFlags = CmdItem.Flags;
            return User32.S_OK;
        }

        /// <summary>
        /// Sub-commands have no children: an empty enumerator is handed back together with
        /// E_NOTIMPL.
        /// </summary>
        public int EnumSubCommands(out IEnumExplorerCommand commandEnum)
        {
            commandEnum = new SubCommandEnumerator(Array.Empty<SubCommandItem>());
            return E_NOTIMPL;
        }

        /// <summary>
        /// Returns one path per item, in selection order; a null array gives an empty result.
        /// </summary>
        public static string[] ConvertShellItemArray(IShellItemArray psiItemArray)
        {
            if (psiItemArray == null)
                return Array.Empty<string>();

            var count = psiItemArray.GetCount();
            var ret = new string[count];
            for (uint i = 0; i < count; ++i)
            {
                var psi = psiItemArray.GetItemAt(i);
                psi.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out string path);

                // A .lnk is replaced by its target only when its folder matches
                // ThemeMonitor.Instance.LastPath, compared case-insensitively; otherwise the link
                // file's own path is kept.
                if (path.EndsWith(LNK_EXT, StringComparison.OrdinalIgnoreCase))
                {
                    var isShellLink = string.Equals(ThemeMonitor.Instance.LastPath, Pri.LongPath.Path.GetDirectoryName(path), StringComparison.OrdinalIgnoreCase);

                    if (isShellLink)
                    {
                        path = ShellLinkHelper.GetShellLinkTarget(path);
                    }
                }

                // Every path, resolved or not, is normalised through IOUtils.GetLongPathName
                // before it is returned.
                ret[i] = IOUtils.GetLongPathName(path);
            }
            return ret;
        }
    }
}
