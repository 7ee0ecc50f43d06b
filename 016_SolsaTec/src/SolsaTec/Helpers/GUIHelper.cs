/*
 * Static helpers for WinForms drawing and layout, text region measuring, progress bar state
 * through Win32 messages, and thread UI culture.
 */
using App.Resources;
using log4net;
using SyvoNor.Utils;
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;
using System.Windows.Forms;

namespace SolsaTec.Helpers
{
    public class GUIHelper
    {
        /// <summary>
        /// Win32 progress bar messages; the state values below are passed and returned with them.
        /// </summary>
        public const int PBM_SETSTATE = 0x0410;
        public const int PBM_GETSTATE = 0x0411;

        private static readonly ILog LOG = LogManager.GetLogger(typeof(GUIHelper));
        public enum ProgressBarStateEnum
        {
            Normal = 1,
            Error = 2,
            Paused = 3,
        }
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Draws dashes from i to i+4 every 6 pixels on all four edges; for width 20, the top
        /// dashes start at 0, 6, 12 and 18.
        /// </summary>
        public static void DrawDottedBorder(Graphics g, Size size, Color color)
        {
            using (var pen = new Pen(color))
            {
                for (int i = 0; i < size.Width; i += 6)
                {
                    g.DrawLine(pen, i, 0, i + 4, 0);
                    g.DrawLine(pen, i, size.Height - 1, i + 4,
                        size.Height - 1);
                }
                for (int j = 0; j < size.Height; j += 6)
                {
                    g.DrawLine(pen, 0, j, 0, j + 4);
                    g.DrawLine(pen, size.Width - 1, j, size.Width - 1,
                        j + 4);
                }
            }
        }

        public static Region GetStringRegion(Graphics g, Font font, RectangleF rect, string text)
        {
            return GetStringRegion(g, font, rect, text, 0, text.Length);
        }

        /// <summary>
        /// Measures one character range and returns its single region.
        /// </summary>
        public static Region GetStringRegion(Graphics g, Font font, RectangleF rect, string text,
            int start, int length)
        {
            // GenericDefault gives a new StringFormat on each access, so setting ranges here
            // affects no other caller.
            var sf = StringFormat.GenericDefault;
            var range = new CharacterRange(start, length);
            sf.SetMeasurableCharacterRanges(new CharacterRange[] { range });
            var regions = g.MeasureCharacterRanges(text, font, rect, sf);
            return regions[0];
        }

        /// <summary>
        /// poss holds flat (start, length) pairs; {0,3,5,2} yields ranges (0,3) and (5,2) and two
        /// regions in that order. An odd length fails the check.
        /// </summary>
        public static Region[] GetStringRegion(Graphics g, Font font, RectangleF rect, string text,
            int[] poss)
        {
            int len = poss.Length;
            Preconditions.CheckArgument(len % 2 == 0, StringTable.DecodeString(62203));

            var sf = StringFormat.GenericDefault;
            CharacterRange[] ranges = new CharacterRange[len / 2];
            for (int i = 0; i < poss.Length; )
            {
                int j = i / 2;
                // Arguments are evaluated left to right, so the first i++ supplies the start and
                // the second the length; j is taken before both.
                ranges[j] = new CharacterRange(poss[i++], poss[i++]);
            }
            sf.SetMeasurableCharacterRanges(ranges);
            var regions = g.MeasureCharacterRanges(text, font, rect, sf);
            return regions;
        }

        /// <summary>
        /// Centers horizontally only; with a parent width of 300 and a control width of 100, Left
        /// becomes 100.
        /// </summary>
        public static void CenterControl(Control control)
        {
            int x = (control.Parent.Width - control.Width) / 2;
            control.Left = x;
        }

        public static ProgressBarStateEnum GetProgressBarState(ProgressBar pBar)
        {
            IntPtr state = SendMessage(pBar.Handle, PBM_GETSTATE, IntPtr.Zero, IntPtr.Zero);
            // The state comes back as the message result and is cast straight to the enum.
            return (ProgressBarStateEnum)(int)state;
        }

        public static void SetProgressBarState(ProgressBar pBar, ProgressBarStateEnum state)
        {
            // The state goes in wParam; the result is ignored.
            IntPtr res = SendMessage(pBar.Handle, PBM_SETSTATE, (IntPtr)(int)state, IntPtr.Zero);
        }

        /// <summary>
        /// languageId is used as a culture identifier; non-positive values return false without
        /// touching the thread. An unknown id raises ArgumentException, which is logged at info
        /// level and returns false.
        /// </summary>
        public static bool TrySetThreadCurrentUiCulture(Thread thread, int languageId)
        {
            if (languageId <= 0)
            {
                return false;
            }
            try
            {
                thread.CurrentUICulture = new CultureInfo(languageId);
                return true;
            }
            catch (ArgumentException ex)
            {
                LOG.Info(string.Format(StringTable.DecodeString(62252), thread.Name, languageId), ex);
                return false;
            }
        }
    }
}
