/*
 * Finds and prepares a WebView2 runtime for WPF controls. Availability checks and environment
 * creation both try the system-installed runtime first, accepted only when its major version
 * exceeds 100, then a runtime under the application data folder. CreateWebView2 builds a
 * transparent control bound to a fixed user data folder. EnsureCoreWebView2Async must then be
 * awaited to initialize that control with the chosen environment and restrict its browser
 * settings. Detection failures are logged and reported as false or a null environment, not thrown.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Renlenia.Common.Properties;
using Pri.LongPath;
using System;
using System.Drawing;
using System.Threading.Tasks;
using log4net;
using Environment = System.Environment;

namespace Renlenia.Common.Helpers
{
    public static class WebView2Helper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebView2Helper));
        /// <summary>
        /// Folder checked for a locally deployed runtime, under the user's roaming application
        /// data.
        /// </summary>
        private static readonly string LibraryPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConstants.ApplicationDataName, "WebView2Loader");

        private static readonly string UserDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConstants.ApplicationDataName, "WebView2");

        /// <summary>
        /// File whose presence in the local runtime folder counts as installed when the version
        /// query fails with an unexpected error.
        /// </summary>
        private const string EdgeProcessName = "msedgewebview2.exe";

        /// <summary>
        /// 判断当前环境是否可以加载 WebView2。
        /// 判断顺序：
        /// 1. 系统安装的WebView2运行时。
        /// 2. 本地目录下的WebView2运行时。
        /// </summary>
        public static bool IsWebView2Available()
        {
            if (IsSystemInstalledWebView2Installed())
            {
                return true;
            }

            // An empty string makes IsWebView2Installed fall back to LibraryPath.
            return IsWebView2Installed("");
        }

        public static WebView2 CreateWebView2()
        {
            // Environment creation also uses UserDataFolder, so both point to the same folder.
            return new WebView2
            {
                CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = UserDataFolder },
                DefaultBackgroundColor = Color.Transparent
            };
        }

        /// <summary>
        /// 确保 WebView2 的所有初始化工作已经就绪
        /// </summary>
        public static async Task EnsureCoreWebView2Async(WebView2 webView)
        {
            // Null when no runtime is found or creation throws; that null is passed to the control
            // unchanged.
            var cv2Env = await GetCoreWebView2EnvironmentAsync(UserDataFolder, LibraryPath);
            await webView.EnsureCoreWebView2Async(cv2Env);

            // 关闭默认脚本对话框
            webView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            // 关闭右键菜单
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            // 关闭开发人员工具
            webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            // 启用主机对象
            webView.CoreWebView2.Settings.AreHostObjectsAllowed = true;
            // 启用脚本
            webView.CoreWebView2.Settings.IsScriptEnabled = true;
            // 关闭表单数据自动记录
            webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
            // 关闭保存密码功能
            webView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
            // 关闭 JS 和 C# 之间的信息传递,防止框架内的JS调取到本电脑内的应用程序
            webView.CoreWebView2.Settings.IsWebMessageEnabled = false;
            // 关闭状态栏
            webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
        }

        /// <summary>
        /// 获取 WebView2 运行环境：优先使用系统安装的运行时，其次使用指定目录下的运行时
        /// </summary>
        private static async Task<CoreWebView2Environment> GetCoreWebView2EnvironmentAsync(string userDataFolder, string libraryPath)
        {
            try
            {
                CoreWebView2Environment cv2Env = null;

                if (IsSystemInstalledWebView2Installed())
                {
                    // A null browser folder lets the library pick the system-installed runtime.
                    cv2Env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                    Log.Info("Load installed webview2 runtime: " + cv2Env.BrowserVersionString);
                    return cv2Env;
                }

                if (IsWebView2Installed(libraryPath))
                {
                    cv2Env = await CoreWebView2Environment.CreateAsync(libraryPath, userDataFolder);
                    Log.Info($"Load webview2 runtime in {libraryPath}: " + cv2Env.BrowserVersionString);
                    return cv2Env;
                }

                // Reached only when neither runtime qualifies, so this returns null.
                return cv2Env;
            }
            catch (Exception e)
            {
                Log.Warn("Create WebView2 environment failed.", e);
                return null;
            }
        }

        #region 检测是否存在可用的WebView2运行时
        /// <summary>
        /// 检测具体路径下的WebView2Loader路径中是否存在WebView2运行时
        /// </summary>
        private static bool IsWebView2Installed(string webView2InstallDirectory = "")
        {
            try
            {
                // Null or empty means the default local folder. The substitution happens before
                // any call that can throw, so the fallback below checks the same folder.
                if (string.IsNullOrEmpty(webView2InstallDirectory))
                {
                    webView2InstallDirectory = LibraryPath;
                }

                if (!Directory.Exists(webView2InstallDirectory)) return false;
                // Only whether this throws matters, since the version is just logged. A missing
                // runtime throws WebView2RuntimeNotFoundException and yields false.
                var version = CoreWebView2Environment.GetAvailableBrowserVersionString(webView2InstallDirectory);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Version installed: " + version);
                }

                return true;
            }
            catch (WebView2RuntimeNotFoundException e)
            {
                Log.Warn("WebView2Runtime not found.", e);
                return false;
            }
            catch (Exception e)
            {
                Log.Warn("Check WebView2 installed failed.", e);
                // Other failures fall back to checking for the runtime executable in the folder.
                return File.Exists(Path.Combine(webView2InstallDirectory, EdgeProcessName));
            }
        }

        /// <summary>
        /// 检测操作系统是否已安装 WebView2 运行时，且主版本号大于 100。
        /// </summary>
        private static bool IsSystemInstalledWebView2Installed()
        {
            try
            {
                var version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Version installed: " + version);
                }

                // A string such as 120.0.2210.91 parses to Major 120 and passes; exactly 100 fails
                // because the test is strict. A null or unparsable string lands in the general
                // catch and returns false.
                var v = new Version(version);
                return v.Major > 100;
            }
            catch (WebView2RuntimeNotFoundException)
            {
                Log.Info("WebView2 runtime not found.");
                return false;
            }
            catch (Exception e)
            {
                Log.Warn("Check WebView2 installed failed.", e);
                return false;
            }
        }
        #endregion
    }
}
