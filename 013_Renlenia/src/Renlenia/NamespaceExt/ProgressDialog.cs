using System;
using System.Runtime.InteropServices;

namespace Renlenia.NamespaceExt
{
    /// <summary>
    /// The shell's standard progress dialog (IProgressDialog of CLSID_ProgressDialog): title, two text
    /// lines, a 0-100 bar, an optional Cancel button and time estimate. The options are taken when the
    /// dialog is shown; the lines and the bar may be set at any time. With AutoClose the dialog closes
    /// when the bar reaches 100.
    /// </summary>
    public sealed class ProgressDialog
    {
        private const uint PROGDLG_NORMAL = 0x0;
        private const uint PROGDLG_AUTOTIME = 0x2;
        private const uint PROGDLG_NOTIME = 0x4;
        private const uint PROGDLG_NOCANCEL = 0x40;

        private IProgressDialog dialog;
        private string title;
        private string line1;
        private string line2;
        private int value;

        public bool AutoClose { get; set; }

        public bool CancelButton { get; set; }

        public bool ShowTimeRemaining { get; set; }

        public string Title
        {
            get => title;
            set { title = value; dialog?.SetTitle(value); }
        }

        public string Line1
        {
            get => line1;
            set { line1 = value; dialog?.SetLine(1, value, false, IntPtr.Zero); }
        }

        public string Line2
        {
            get => line2;
            set { line2 = value; dialog?.SetLine(2, value, false, IntPtr.Zero); }
        }

        public int Value
        {
            get => value;
            set
            {
                this.value = value;
                dialog?.SetProgress((uint)Math.Max(0, value), 100);
                if (AutoClose && value >= 100) Close();
            }
        }

        public bool HasUserCancelled => dialog != null && dialog.HasUserCancelled();

        public void Show()
        {
            if (dialog != null) return;
            dialog = (IProgressDialog)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F8383852-FCD3-11d1-A6B9-006097DF5BD4"), true));
            dialog.SetTitle(title ?? string.Empty);
            if (line1 != null) dialog.SetLine(1, line1, false, IntPtr.Zero);
            if (line2 != null) dialog.SetLine(2, line2, false, IntPtr.Zero);
            var flags = PROGDLG_NORMAL | (ShowTimeRemaining ? PROGDLG_AUTOTIME : PROGDLG_NOTIME) | (CancelButton ? 0 : PROGDLG_NOCANCEL);
            dialog.StartProgressDialog(IntPtr.Zero, null, flags, IntPtr.Zero);
        }

        public void Close()
        {
            if (dialog == null) return;
            dialog.StopProgressDialog();
            Marshal.FinalReleaseComObject(dialog);
            dialog = null;
        }

        [ComImport]
        [Guid("EBBC7C04-315E-11d2-B62F-006097DF5BD4")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IProgressDialog
        {
            void StartProgressDialog(IntPtr hwndParent, [MarshalAs(UnmanagedType.IUnknown)] object punkEnableModless, uint dwFlags, IntPtr pvResevered);
            void StopProgressDialog();
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pwzTitle);
            void SetAnimation(IntPtr hInstAnimation, ushort idAnimation);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.Bool)]
            bool HasUserCancelled();
            void SetProgress(uint dwCompleted, uint dwTotal);
            void SetProgress64(ulong ullCompleted, ulong ullTotal);
            void SetLine(uint dwLineNum, [MarshalAs(UnmanagedType.LPWStr)] string pwzString, [MarshalAs(UnmanagedType.VariantBool)] bool fCompactPath, IntPtr pvResevered);
            void SetCancelMsg([MarshalAs(UnmanagedType.LPWStr)] string pwzCancelMsg, IntPtr pvResevered);
            void Timer(uint dwTimerAction, IntPtr pvResevered);
        }
    }
}
