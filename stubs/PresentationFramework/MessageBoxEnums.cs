// Mono-side stand-in for the two PresentationFramework enums that IWpfController.ShowMessageBox names
// (Mono ships no WPF). Same names, namespace and values as WPF's, so the client's compiled calls bind to them;
// the WinForms controller turns them into WinForms message boxes.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}
