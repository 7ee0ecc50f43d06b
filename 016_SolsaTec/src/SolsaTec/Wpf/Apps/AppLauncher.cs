/*
 * Finds the NorleRio executable, opens a document in it, or offers its installer when it is
 * missing. GetAppFullPath is the single probe behind both OpenInNorleRio and IsNorleRioInstalled.
 * The sign-in check UseNewFEUiPostSignUp decides whether the installer dialogs appear or a web
 * page opens instead. The firewall rule and the file-type registration are both handed to
 * ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback. Each call gets an argument array
 * and a separate command string. Both of those paths log failures as warnings and never throw to
 * the caller.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using SolsaTec.Settings;
using SolsaTec.Wpf.Infrastructure.Constants;
using SolsaTec.Helpers;
using SolsaTec.Upgrade;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;
using log4net;
using Renlenia.Common.Models.ExternalApp;
using SolsaTec.WpfExtensions;
using SolsaTec.GUI;
using SyvoNor.Utils;
using Process = System.Diagnostics.Process;

#endregion

namespace SolsaTec.Wpf.Apps
{
    /// <summary>
    /// Static helpers that open documents in NorleRio or offer its installer, register its file types
    /// through the registry modifier, and add an inbound firewall rule for the client.
    /// </summary>
    public class AppLauncher
    {
        private const string EO2_SUITE_BINARY_NAME = "eo2suite.exe";
        private const string ADD_ASSOCIATED_FILE_TEMPLATE_NAME = "add-associated-file.xml";
        /// <summary>
        /// Looked up in RenleniaDirectories.Current and run to write the file-type registry entries
        /// from the template.
        /// </summary>
        private const string REGISTRY_MANAGER_BINARY_NAME = "Renlenia.RegistryModifier.exe";
        private static readonly ILog logger = LogManager.GetLogger(typeof(AppLauncher));

        /// <summary>
        /// When the executable is found, it starts with "/startfrombrowser", the quoted uri and the
        /// IsInternalUser(true) value. Otherwise the install dialog opens with the same uri.
        /// </summary>
        public static void OpenInNorleRio(string uri)
        {
            var appFullPath = GetAppFullPath();
            if (File.Exists(appFullPath))
            {
                var success = ProcessUtils.StartProcessAndHandleException(new ProcessStartInfo
                {
                    FileName = appFullPath,
                    Arguments = string.Format("/startfrombrowser {0} {1}", QuoteArgument(uri),
                        PrimitiveMethods.IsInternalUser(true))
                }, false);
                // Returns whatever the start result was, so a failed start does not fall through
                // to the install dialog.
                return;
            }

            ShowNorleRioInstallDialog(uri);
        }

        public static bool IsNorleRioInstalled()
        {
            return File.Exists(GetAppFullPath());
        }

        /// <summary>
        /// Quotes one argument so the Windows command-line parser reads it back unchanged. For
        /// example, a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\". A null or empty value
        /// yields an empty string, not "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var sb = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in value)
            {
                if (c == '\\')
                {
                    // Backslashes are counted rather than copied, because how many to write
                    // depends on what follows them.
                    backslashes++;
                    continue;
                }

                // Before a quote each pending backslash is doubled and one more escapes the quote.
                // Before any other character they are written as they were.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }

            // Trailing backslashes are doubled so the closing quote added next is not read as
            // escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        public static void CheckAndAddFirewallRule()
        {
            // Runs on the thread pool without being awaited, so the caller returns at once. Any
            // exception is only logged.
            var task = Task.Run(() =>
            {
                try
                {
                    var tempDir = Path.Combine(RenleniaDirectories.Current, ".tmp");
                    var solsaTecPath = Path.Combine(RenleniaDirectories.Current, RenleniaConstants.SolsaTecExe);
                    // The netsh argument line adds an inbound allow rule named after the
                    // executable for its full path. It is passed as the third argument next to the
                    // service arguments.
                    var command = $@"advfirewall firewall add rule name=""{RenleniaConstants.SolsaTecExeName}"" dir=in action=allow program=""" + solsaTecPath + "\"";

                    // The rule is looked up by name and program path, and nothing is started when
                    // a match already exists.
                    var fileExists = WinFirewallUtils.IsFirewallExceptionRuleExists(RenleniaConstants.SolsaTecExeName, solsaTecPath);
                    if (!fileExists)
                    {
                        var args = new[]
                        {
                            "--productName=eo-ws-suite", "--action=createXMLConfig", tempDir, "netsh",
                            RenleniaConstants.SolsaTecExeName, "\"" + solsaTecPath + "\""
                        };
                        ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(tempDir, args, command);
                    }
                }
                catch (Exception e)
                {
                    logger.Warn("Failed to check and add firewall rule", e);
                }
            });
        }

        public static void AddNorleRioFileAssociation()
        {
            // Registration only happens when no NorleRio executable is found. It also stops when
            // HKEY_CLASSES_ROOT already has an "idp" or "slashdoc" key.
            if (IsNorleRioInstalled())
            {
                return;
            }

            if (Registry.ClassesRoot.GetSubKeyNames().Any(s =>
                    s.Equals("idp")
                    || s.Equals("slashdoc")))
            {
                return;
            }

            // GetTempFileName creates the file here, and the finally block deletes it on every
            // path, success or failure.
            var tempFile = Path.GetTempFileName();
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Single throws if no resource or more than one resource ends with the template
                // name. The catch below logs that as a warning.
                var resourceName = assembly.GetManifestResourceNames()
                    .Single(r => r.EndsWith(ADD_ASSOCIATED_FILE_TEMPLATE_NAME));
                using (var resourceStream = assembly.GetManifestResourceStream(resourceName))
                using (var reader = new StreamReader(resourceStream))
                {
                    File.WriteAllText(tempFile, reader.ReadToEnd());
                }

                if (!File.Exists(tempFile))
                {
                    throw new FileNotFoundException("couldn't write template file to temp directory", tempFile);
                }

                var eo2BinPath =
                    Path.Combine(RenleniaDirectories.Current, REGISTRY_MANAGER_BINARY_NAME);

                if (!File.Exists(eo2BinPath))
                {
                    throw new FileNotFoundException("couldn't find Renlenia RegistryModifier", eo2BinPath);
                }


                // The template path is wrapped in quotes so a temp path with spaces stays one
                // argument.
                var args = new List<string> { "--templateFile=\"" + tempFile + "\"" };
                args.AddRange(GetAssociatedTemplateStringsArray());

                // The array form puts the product name, the action and the binary path ahead of
                // the template and param arguments. The string form built next holds only the
                // template and param arguments.
                var progArgs = new List<string>
                    { "--productName=eo-ws-suite", "--action=createXMLConfig", eo2BinPath };
                progArgs.AddRange(args);
                var progArgString = string.Join(" ", args);


                var started =
                    ProcessUtils.StartProcessFromMaintenanceServiceWithUacFallback(eo2BinPath, progArgs.ToArray(),
                        progArgString);
                if (started)
                {
                    logger.Info("File association added for NorleRio");
                }
                else
                {
                    // Thrown so a failed start is logged by the same catch; it never leaves this
                    // method.
                    throw new InvalidOperationException(
                        "unable to start EO2SuiteBin.exe for adding file registry association");
                }
            }
            catch (Exception e)
            {
                logger.Warn("error during add file registry association", e);
            }
            finally
            {
                IOUtils.DeleteFileQuietly(tempFile);
            }
        }

        /// <summary>
        /// Probes in order: the LocalApplicationData vendor folder, Program Files, Program Files
        /// (x86), then the registry install location. The first existing file wins, and an empty
        /// string means none was found.
        /// </summary>
        private static string GetAppFullPath()
        {
            var path1 =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Kingsoft", "eo2suite5.0", EO2_SUITE_BINARY_NAME);

            var path2 = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "eo2suite5.0", EO2_SUITE_BINARY_NAME);

            var path3 = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                "eo2suite5.0", EO2_SUITE_BINARY_NAME);

            if (File.Exists(path1))
            {
                return path1;
            }

            if (File.Exists(path2))
            {
                return path2;
            }

            if (File.Exists(path3))
            {
                return path3;
            }

            var location = RegistryUtils.TryGetNorleRioInstallLocation();
            if (!string.IsNullOrEmpty(location))
            {
                var result =
                    Path.Combine(location, EO2_SUITE_BINARY_NAME);
                if (File.Exists(result))
                {
                    return result;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Each "--paramN=value" pair is wrapped whole in quotes.
        /// </summary>
        private static IEnumerable<string> GetAssociatedTemplateStringsArray()
        {
            var list = new List<string>
            {
                "--param1=" + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "--param2=" + Path.GetDirectoryName(RenleniaDirectories.Current.TrimEnd(Path.DirectorySeparatorChar)),
                "--param3=" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            };
            return list.Select(s => "\"" + s + "\"");
        }

        private static void ShowNorleRioInstallDialog(string clickyUri = "")
        {
            // A signed-in user gets the installer dialog plus a tracking event. Everyone else gets
            // the NorleRio home page.
            if (UseNewFEUiPostSignUp)
            {
                ExternalAppInstallerDialogHelper.ShowInstallerDialog(AppType.NorleRio, clickyUri);
                // Lower-casing lets ".DOCX" match ".docx". Any other extension, or none, is
                // reported as BrowserContext.
                var extension = Path.GetExtension(clickyUri).ToLower();
                string from;
                switch (extension)
                {
                    case ".doc":
                        from = NorleRioInstallerDialogFrom.EditDoc;
                        break;
                    case ".docx":
                        from = NorleRioInstallerDialogFrom.EditDocx;
                        break;
                    case ".xls":
                        from = NorleRioInstallerDialogFrom.EditXls;
                        break;
                    case ".xlsx":
                        from = NorleRioInstallerDialogFrom.EditXlsx;
                        break;
                    default:
                        from = NorleRioInstallerDialogFrom.BrowserContext;
                        break;
                }

                TeaHelper.SendAppShowRecEventAsync(AppType.NorleRio, from);
                return;
            }

            WebUrlHelper.OpenNorleRioHomePage();
        }

        /// <summary>
        /// The installer dialog needs a signed-in user, a 64-bit process and an OS major version of
        /// 10 or more. Failing any of these opens the plugin's web page instead.
        /// </summary>
        public static void ShowZoteroPluginInstallingDialog()
        {
            // 加载后面的链接需要登录状态
            if (UseNewFEUiPostSignUp)
            {
                if (Environment.Is64BitProcess)
                {
                    if (Environment.OSVersion.Version.Major >= 10)
                    {
                        ExternalAppInstallerDialogHelper.ShowInstallerDialog(AppType.Zotero, "");
                        TeaHelper.SendAppShowRecEventAsync(AppType.Zotero, "");
                        return;
                    }
                }
            }

            WebUrlHelper.OpenWebSiteUrl(WebSiteUrls.ZoteroPaHome, false);
        }

        /// <summary>
        /// True only when the lifecycle is initialized, UserContext is inited, and the current user
        /// has a non-empty UserUniqueId.
        /// </summary>
        private static bool UseNewFEUiPostSignUp
        {
            get
            {
                if (RenleniaInteractor.LifeCycle.IsInitialized)
                {
                    if (UserContext.IsInited)
                    {
                        return !string.IsNullOrEmpty(UserContext.GetCurrentUser().UserUniqueId);
                    }
                }

                return false;
            }
        }
    }
}
