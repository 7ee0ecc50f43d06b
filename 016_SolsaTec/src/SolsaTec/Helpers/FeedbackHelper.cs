/*
 * Packs diagnostic logs and a plain-text info summary into a zip file that the user picks. The
 * public PackageLog proposes a unique Desktop file name, shows a save dialog and, on OK, hands the
 * chosen path to the private overload. That overload runs on a LoadingForm worker. It copies three
 * log directories, the access logs and a generated info file into one temp folder, zips that
 * folder, deletes it, and then either logs the error or opens the zip in Explorer. The static
 * fields are computed once, when the type is initialized, and every method reads them.
 */
using App.Resources;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using Microsoft.VisualBasic.Devices;
using SolsaTec.Common;
using SolsaTec.GUI;
using SolsaTec.GUI.UI;
using SolsaTec.Shared;
using SolsaTec.Upgrade;
using SyvoNor;
using SyvoNor.Utils;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Pri.LongPath;
using System.Text;
using System.Collections.Generic;

namespace SolsaTec.Helpers
{
    public static class FeedbackHelper
    {
        /// <summary>
        /// Name of the info file written at the root of the package.
        /// </summary>
        private static readonly string FEEDBACK_INFO_FILE_NAME = StringTable.DecodeString(61948);
        private static readonly ILog LOG = LogManager.GetLogger(typeof(FeedbackHelper));
        private static readonly string DESKTOP_FOLDER = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        private static readonly string SYSTEM_VERSION = BasicUtils.SystemVersion;
        /// <summary>
        /// Built once from an environment variable's value plus three fixed segments; AddAccessLogs
        /// does nothing when this directory is absent.
        /// </summary>
        private static readonly string ACCESS_LOG_DIR = Path.Combine(System.Environment.GetEnvironmentVariable(StringTable.DecodeString(61981)), StringTable.DecodeString(62002), StringTable.DecodeString(62019), StringTable.DecodeString(62036));
        /// <summary>
        /// Copies only top-level files that match the pattern, not subfolders. The destination is
        /// created only after the source is confirmed to exist, so no empty folder is added to the
        /// zip otherwise. Errors are logged rather than thrown; an error stops the loop, leaving
        /// earlier copies in place and skipping the rest.
        /// </summary>
        private static void AddAccessLogs(String destDir)
        {
            if (!Directory.Exists(ACCESS_LOG_DIR))
                return;
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }
            try
            {
                foreach (String srcPath in Directory.GetFiles(ACCESS_LOG_DIR, StringTable.DecodeString(61486), System.IO.SearchOption.TopDirectoryOnly))
                {
                    String filename = Path.GetFileName(srcPath);
                    String destPath = Path.Combine(destDir, filename);
                    // Without the overwrite flag, File.Copy throws if destPath already exists; the
                    // general catch below handles that and ends the loop.
                    File.Copy(srcPath, destPath);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                LOG.Warn(StringTable.DecodeString(61525) + ex.Message);
            }
            catch (Exception ex)
            {
                LOG.Warn(StringTable.DecodeString(61525) + ex.Message);
            }
        }

        /// <summary>
        /// Five lines are always present; four session lines follow only when a SyncSession
        /// instance exists. Each line gets Environment.NewLine, so the text ends with a newline.
        /// </summary>
        private static string GenerateFeedbackFileContent()
        {
            string dateInfo = string.Format(StringTable.DecodeString(61580), DateTime.Now);
            string systemVersion = StringTable.DecodeString(61647) + SYSTEM_VERSION;
            string appVersion = string.Format(StringTable.DecodeString(61656), UpgradeThread.CURRENT_VERSION);
            string dotNetVersion = StringTable.DecodeString(61671) + DotNetVersionUtil.GetInstalledDotNetVersion();
            string driverInfo = StringTable.DecodeString(61684);
            driverInfo += DriverUtils.IsDriverInstalled() ? StringTable.DecodeString(61702) : StringTable.DecodeString(61697);

            var basicInfoList = new List<string> { dateInfo, appVersion, systemVersion, dotNetVersion, driverInfo };
            // Without a created session, the file holds just the five basic lines.
            if (SyncSession.IsInstanceCreated)
            {
                string phoneInfo = SyncSession.GetInstance().IsProcessing ? StringTable.DecodeString(61718) : StringTable.DecodeString(61709);
                string usernameInfo = StringTable.DecodeString(61727) + SyncSession.GetInstance().PendingSetting;
                string nuidInfo = StringTable.DecodeString(61736) + SyncSession.GetInstance().ApiEndpoint;
                bool isEmailBinded = SyncSession.GetInstance().IsOnline;
                bool isEmailVerified = SyncSession.GetInstance().IsMetered;
                string emailVerifiedStatus;
                // If IsOnline is true, one of two strings is chosen by IsMetered; otherwise a
                // third string is used.
                if (isEmailBinded)
                {
                    emailVerifiedStatus = isEmailVerified ? StringTable.DecodeString(61754) : StringTable.DecodeString(61745);
                }
                else
                {
                    emailVerifiedStatus = StringTable.DecodeString(61761);
                }
                // On a foreign host, the status is replaced entirely by a prefix plus the app
                // server host name, whatever the two flags were.
                if (EndPointManager.Instance.IsForeignHost)
                {
                    emailVerifiedStatus = StringTable.DecodeString(61770) + EndPointManager.Instance.SelectedPair.AppServer.HostName;
                }
                // The appended order is PendingSetting, ApiEndpoint, status, then the IsProcessing
                // line, not the order they were computed in.
                basicInfoList.AddRange(new List<string> { usernameInfo, nuidInfo, emailVerifiedStatus, phoneInfo });
            }

            var feedbackInfo = new StringBuilder();
            foreach (string info in basicInfoList)
            {
                feedbackInfo.Append(info + Environment.NewLine);
            }
            return feedbackInfo.ToString();
        }

        /// <summary>
        /// Write failures are only logged, so packaging continues and the zip simply lacks the info
        /// file.
        /// </summary>
        private static void SaveFeedbackFile(string feedbackFilePath)
        {
            try
            {
                File.WriteAllText(feedbackFilePath, GenerateFeedbackFileContent());
            }
            catch (Exception ex)
            {
                LOG.Warn(ex);
            }
        }

        /// <summary>
        /// Fills the format with the resource name, the sanitized PendingSetting (empty when there
        /// is no session or the setting is empty), SYSTEM_VERSION and the current time.
        /// </summary>
        private static string GenerateDefaultZipFileName()
        {
            string nuid = "";
            if (SyncSession.IsInstanceCreated)
            {
                if (!string.IsNullOrEmpty(SyncSession.GetInstance()?.PendingSetting))
                {
                    // Characters that IOUtils treats as invalid are each replaced with '_' so the
                    // value can appear in a file name.
                    nuid = IOUtils.ConvertAllInvalidCharsToSpecificChar(
                        SyncSession.GetInstance().PendingSetting, '_');
                }
            }
            var zipFileName = string.Format(StringTable.DecodeString(61779),
                new object[] { LocalizedResources.RENLENIA_ZIP_LOG_FILE_NAME, nuid, SYSTEM_VERSION, DateTime.Now });
            // The Desktop path is used only to find a free name; the caller keeps just the file
            // name part for the dialog.
            return DirectoryUtils.GetUniqueNewFilePath(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop), zipFileName));
        }

        /// <summary>
        /// Entry point; if the dialog is cancelled, nothing is packaged.
        /// </summary>
        public static void PackageLog()
        {
            string defaultZipFileName = GenerateDefaultZipFileName();
            SaveFileDialog saveDlg = new SaveFileDialog
            {
                InitialDirectory = DESKTOP_FOLDER,
                RestoreDirectory = true,
                Filter = StringTable.DecodeString(61850),
                FilterIndex = 1,
                Title = LocalizedResources.PACKAGE_RENLENIA_LOG,
                FileName = Path.GetFileName(defaultZipFileName)
            };
            if (saveDlg.ShowDialog() == DialogResult.OK)
            {
                // FileName here is the full path chosen in the dialog.
                String zipFilePath = saveDlg.FileName;
                PackageLog(zipFilePath);
            }
        }

        private static void PackageLog(string zipsavePath)
        {
            // Keys are folder names inside the package; values are the source directories copied
            // under them.
            Dictionary<string, string> contents = new Dictionary<string, string>();
            contents.Add(StringTable.DecodeString(61893), DirectoryUtils.PATH_LOGS_DIR);
            contents.Add(StringTable.DecodeString(61906), DirectoryUtils.PATH_SERVIVE_LOG_DIR);
            contents.Add(StringTable.DecodeString(61927), DirectoryUtils.OUTLOOK_LOG_DIR);
            LoadingForm loadingForm = new LoadingForm(LocalizedResources.PLEASE_WAIT_PACKAGING_LOG);
            // Runs on the worker; an exception that escapes, for example from CreateZip, reaches
            // the completion handler as e.Error.
            loadingForm.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                // A fixed folder name under the user's temp path, created if missing.
                String tmpDir = Path.Combine(Path.GetTempPath(), StringTable.DecodeString(193935));
                if (!Directory.Exists(tmpDir))
                {
                    Directory.CreateDirectory(tmpDir);
                }
                foreach (var entry in contents)
                {
                    string tmpPath = entry.Value;
                    // Each source is copied on its own, so a missing or unreadable directory is
                    // logged and the others still get packaged.
                    try
                    {
                        string dstPath = Path.Combine(tmpDir, entry.Key);
                        IOUtils.CopyDirectory(tmpPath, dstPath);

                    }
                    catch (Exception ex)
                    {
                        LOG.Warn(StringTable.DecodeString(193958) + tmpPath, ex);
                    }
                }
                // Access logs and the info file are added after the copies, so everything is in
                // tmpDir before zipping starts.
                AddAccessLogs(Path.Combine(tmpDir, StringTable.DecodeString(194019)));
                SaveFeedbackFile(Path.Combine(tmpDir, FEEDBACK_INFO_FILE_NAME));
                FastZip zip = new FastZip();
                // The recurse flag is true and the filter is null, so every file under tmpDir goes
                // in with paths relative to it; the zip itself is written outside tmpDir.
                zip.CreateZip(zipsavePath, tmpDir, true, null);
                // Removes the staging folder once the zip exists; this runs only if CreateZip did
                // not throw.
                IOUtils.DeleteDirectoryQuietly(new DirectoryInfo(tmpDir));
            };
            loadingForm.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                // Failure is only logged; on success the zip is shown in Explorer.
                if (e.Error != null)
                {
                    LOG.Error(StringTable.DecodeString(194038) + zipsavePath, e.Error);
                }
                else
                {
                    ShellHelper.OpenFileInExplorer(zipsavePath);
                    LOG.Info(StringTable.DecodeString(194099) + zipsavePath + StringTable.DecodeString(194120));
                }
            };
            loadingForm.Run();
        }
    }
}
