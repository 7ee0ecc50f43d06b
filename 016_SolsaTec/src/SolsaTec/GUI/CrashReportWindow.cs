using System;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.Helpers;

namespace SolsaTec.GUI
{
    public enum BugType
    {
        BUG
    }

    /// <summary>
    /// Tells the user about a failure and offers to pack the logs for support (FeedbackHelper).
    /// </summary>
    public static class CrashReportWindow
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(CrashReportWindow));

        public static void ReportException(Exception exception, BugType bugType, string message)
        {
            log.Error(bugType + ": " + message, exception);
            var result = MessageBox.Show(message + Environment.NewLine + exception.Message,
                LocalizedResources.RENLENIA_ERROR_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
            if (result == DialogResult.OK)
            {
                FeedbackHelper.PackageLog();
            }
        }
    }
}
