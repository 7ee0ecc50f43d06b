/*
 * Holds the description of one context-menu sub-command that ExplorerSubCommandBase reports to the
 * shell. Canonical GUID, tooltip, icon number and command code are fixed at construction, while
 * title, flags and state can be changed later through setters. The nullable icon number and
 * command code carry meaning: null means no icon and an Invoke that sends nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Renlenia.COMLocalServer.Interop;

namespace Renlenia.COMLocalServer.ShellServices.ContextMenu
{
    [SuppressMessage("Style", "IDE0060:删除未使用的参数")]
    public class SubCommandItem
    {
        private readonly Guid _canonicalName;
        /// <summary>
        /// Null makes Invoke return S_OK without contacting the pipe.
        /// </summary>
        private readonly byte? _commandCode;
        /// <summary>
        /// Null makes GetIcon return E_NOTIMPL; otherwise it is the resource index, raised by 1000
        /// on a non-white background.
        /// </summary>
        private readonly uint? _iconNumber;
        private readonly string _tooltip;
        private string _title;
        private EXPCMDFLAGS _flags;
        private EXPCMDSTATE _state;

        public SubCommandItem(Guid canonicalName,
                              string title,
                              string tooltip,
                              uint? iconNumber,
                              EXPCMDFLAGS flags,
                              EXPCMDSTATE state,
                              byte? commandCode)
        {
            this._canonicalName = canonicalName;
            this._title = title;
            this._tooltip = tooltip;
            this._iconNumber = iconNumber;
            // Flags and State are assigned through their setters, unlike the read-only fields
            // above.
            this.Flags = flags;
            this.State = state;
            this._commandCode = commandCode;
        }

        public Guid CanonicalName
        {
            get
            {
                return this._canonicalName;
            }
        }

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }

        public string ToolTip
        {
            get
            {
                return this._tooltip;
            }
        }

        public uint? IconNumber
        {
            get
            {
                return this._iconNumber;
            }
        }

        public EXPCMDFLAGS Flags
        {
            get
            {
                return this._flags;
            }
            set
            {
                _flags = value;
            }
        }

        /// <summary>
        /// Invoke compares this to ECS_CHECKBOX | ECS_CHECKED exactly to decide whether pinned
        /// files are filtered out of a multi-item request.
        /// </summary>
        public EXPCMDSTATE State
        {
            get
            {
                return this._state;
            }
            set
            {
                this._state = value;
            }
        }

        public byte? CommandCode
        {
            get { return this._commandCode; }
        }
    }
}
