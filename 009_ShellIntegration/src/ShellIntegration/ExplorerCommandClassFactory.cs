/*
 * Creates ExplorerCommand COM objects for the shell and enumerates sub-commands. The factory
 * accepts three interface IDs, refreshes ThemeMonitor, and returns a null pointer without error
 * when the system does not use the light theme. SubCommandEnumerator walks a fixed array of
 * SubCommandItem with a cursor, wrapping each entry in a new ExplorerSubCommand.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Renlenia.COMLocalServer;
using Renlenia.COMLocalServer.Interop;
using Renlenia.COMLocalServer.ShellServices.ContextMenu;

namespace ShellIntegration
{
    internal class ExplorerCommandClassFactory : ClassFactoryBase
    {
        private const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        public ExplorerCommandClassFactory()
        {
        }

        /// <summary>
        /// Aggregation is refused with CLASS_E_NOAGGREGATION, and any other interface ID is refused
        /// with E_NOINTERFACE, both thrown as exceptions.
        /// </summary>
        public override void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (pUnkOuter != IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(CLASS_E_NOAGGREGATION);
            }

            if (riid == typeof(ExplorerCommand).GUID
             || riid == new Guid(COMDefine.COMGUID.ExplorerCommandIID)
             || riid == new Guid(COMDefine.COMGUID.IEnumExplorerCommandIID))
            {
                // Refreshed first so the theme check below reads the current setting.
                ThemeMonitor.Instance.Refresh();
                if (ThemeMonitor.Instance.SystemUsesLightTheme == false)
                {
                    ppvObject = IntPtr.Zero;
                    return;
                }
                else
                {
                    ppvObject = Marshal.GetComInterfaceForObject(new ExplorerCommand(), typeof(IExplorerCommand));
                    return;
                }
            }
            Marshal.ThrowExceptionForHR(User32.E_NOINTERFACE);
        }
    }

    internal class SubCommandEnumerator : IEnumExplorerCommand
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SubCommandEnumerator));
        /// <summary>
        /// Array built once from the enumerable; later changes to the source are not seen.
        /// </summary>
        private readonly SubCommandItem[] _subcommands;
        /// <summary>
        /// Cursor shared by Next, Skip and Reset; Clone copies its value.
        /// </summary>
        private uint _index;

        public SubCommandEnumerator(System.Collections.Generic.IEnumerable<SubCommandItem> subcommands)
        {
            _subcommands = subcommands.ToArray();
        }

        /// <summary>
        /// Example with 3 items and celt 2: the first call fetches 2 and returns S_OK, the second
        /// fetches 1 and returns S_FALSE, and later calls fetch 0 with S_FALSE. Exceptions are
        /// logged and reported as E_FAIL.
        /// </summary>
        public int Next(uint celt,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IExplorerCommand[] pUICommand,
            out uint pceltFetched)
        {
            pceltFetched = 0;

            try
            {
                if (this._index < (uint)_subcommands.Length)
                {
                    uint i;
                    for (i = 0; i < celt && this._index < (uint)_subcommands.Length; i++)
                    {
                        // Each fetch creates a new wrapper, but all wrappers share the same
                        // SubCommandItem.
                        pUICommand[i] = new ExplorerSubCommand(this._subcommands[this._index]);
                        ++this._index;
                    }
                    pceltFetched = i;

                    if (i == celt)
                    {
                        return User32.S_OK;
                    }
                }

                return User32.S_FALSE;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(SubCommandEnumerator)}.{nameof(Next)}", ex);
                return User32.E_FAIL;
            }
        }

        public int Skip(uint count)
        {
            // The cursor moves even past the end. With 3 items at index 2, Skip(2) leaves index 4
            // and returns S_FALSE, after which Next fetches nothing.
            return ((this._index += count) <= (uint)_subcommands.Length) ? User32.S_OK : User32.S_FALSE;
        }

        public void Reset()
        {
            this._index = 0;
        }

        public IEnumExplorerCommand Clone()
        {
            // The clone gets its own array of the same items at the same position, so advancing
            // one enumerator does not move the other.
            var clone = new SubCommandEnumerator(this._subcommands);
            clone._index = this._index;
            return clone;
        }
    }
}
