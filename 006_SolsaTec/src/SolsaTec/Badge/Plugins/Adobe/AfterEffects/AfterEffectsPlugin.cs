using System;
using System.IO;
using System.Text;
using SolsaTec.Badge.Common.Msaa;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.Adobe.Common;

namespace SolsaTec.Badge.Plugins.Adobe.AfterEffects
{
    /// <summary>
    /// Adobe After Effects, followed like Premiere Pro: the project path is read from the main
    /// window's title ("Adobe After Effects &lt;version&gt; - &lt;path&gt;").
    /// </summary>
    internal class AfterEffectsPlugin : AdobePluginBase
    {
        private const string TitleSeparator = " - ";

        public AfterEffectsPlugin(MsaaEventSource msaaEventSource) : base(msaaEventSource)
        {
            ProcessName = "AfterFX";
            WindowClassName = "AE_CApplication";
            WindowTilePrefix = "Adobe After Effects";
        }

        public override string Name => "Adobe After Effects";

        public override string GetFileFullPath(IntPtr hWnd)
        {
            var len = NativeMethods.GetWindowTextLength(hWnd);
            var builder = new StringBuilder(len + 1);
            NativeMethods.GetWindowText(hWnd, builder, len + 1);
            var title = builder.ToString();
            if (!title.StartsWith(WindowTilePrefix, StringComparison.Ordinal)) return string.Empty;
            var separator = title.IndexOf(TitleSeparator, StringComparison.Ordinal);
            if (separator < 0) return string.Empty;
            // A trailing '*' marks unsaved changes.
            var path = title.Substring(separator + TitleSeparator.Length).TrimEnd('*');
            return File.Exists(path) ? path : string.Empty;
        }

        public override bool CheckHWndFromAdobe(IntPtr hWnd)
        {
            return WindowInterop.GetAncestorWindowClassName(hWnd) == WindowClassName;
        }

        public override bool CheckHWndIsAncestorWindow(IntPtr hWnd)
        {
            return WindowInterop.GetWindowClassName(hWnd) == WindowClassName;
        }
    }
}
