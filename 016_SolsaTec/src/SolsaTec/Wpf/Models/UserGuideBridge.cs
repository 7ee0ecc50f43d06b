/*
 * Serves as a COM-visible bridge whose public methods are meant to be called from the web window.
 * Each method either forwards to an action the host assigns or queries UserGuideHelper or
 * AppConfig. Exceptions are logged, with the instance's UserId where included, instead of being
 * thrown back to the caller. OpenRenleniaFolder and ChangeIndustry run their actions on the thread
 * pool and return at once, while ShowRenlenia and CloseWebWindow invoke theirs on the calling
 * thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Vanara.Extensions.Reflection;

namespace SolsaTec.Wpf.Models;

/// <summary>
/// AutoDual exposes every public member, including property setters, through a dual COM interface.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.AutoDual)]
public class UserGuideBridge
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(UserGuideBridge));

    //web窗口关闭时触发该事件
    public Action CloseAction { get; set; }

    //显示主窗口
    public Action ShowRenleniaAction { get; set; }

    public Action OpenRenleniaFolderAction { get; set; }
    public Action<string>? IndustryChangedAction { get; set; }

    /// <summary>
    /// Each instance gets a random UserId. A UI culture name starting with zh, such as zh-CN, gives
    /// zh; any other name or an exception gives en-US.
    /// </summary>
    public UserGuideBridge()
    {
        UserId = Guid.NewGuid().ToString();
        try
        {
            if (!Thread.CurrentThread.CurrentUICulture.Name.StartsWith("zh"))
            {
                Language = "en-US";
            }
            else
            {
                Language = "zh";
            }
        }
        catch
        {
            Language = "en-US";
        }
    }

    public string UserId { get; set; }
    public string Language { get; set; }

    public bool ForBadge { get; set; }
    public void ShowRenlenia()
    {
        try
        {
            ShowRenleniaAction?.Invoke();
        }
        catch (Exception ex)
        {
            logger.Info($"ShowRenleniaAction of {UserId} is error", ex);
        }
    }

    public void CloseWebWindow()
    {
        try
        {
            CloseAction?.Invoke();
        }
        catch (Exception ex)
        {
            logger.Info($"CloseAction of {UserId} is error", ex);
        }
    }

    /// <summary>
    /// Returns an empty string both before the first upload and when fetching the code throws, so
    /// callers cannot tell these cases apart.
    /// </summary>
    public string GetQrCode()
    {
        if (!GetFirstUploadState())
        {
            return string.Empty;
        }

        try
        {
            return UserGuideHelper.GetRedEnvelopeQrCode();
        }
        catch (Exception ex)
        {
            logger.Info($"GetMessageQrCode of {UserId} is error",ex);
            return string.Empty;
        }
    }

    public bool GetFirstUploadState()
    {
        return UserGuideHelper.HasFileFirstUpload();
    }

    public void OpenRenleniaFolder()
    {
        // This is fire-and-forget: the caller never waits, and failures appear only as warning
        // logs.
        _ = Task.Run(() =>
        {
            try
            {
                OpenRenleniaFolderAction?.Invoke();
            }
            catch (Exception ex)
            {
                logger.Warn($"OpenRenleniaFolderAction of {UserId} is error", ex);
            }
        });
    }

    public string GetClientInfo(string key)
    {
        try
        {
            // The key is matched case-insensitively and bypasses AppConfig; the bool's True or
            // False is lowercased to true or false.
            if (key.Equals("IsFromSignup", StringComparison.OrdinalIgnoreCase))
            {
                return UserGuideHelper.IsFromSignup.ToString().ToLower();
            }
            // Other keys are read by property name from AppConfig.Instance. A null value gives
            // empty, and a lookup failure reaches the catch, which also gives empty; a true bool
            // property returns "true".
            return AppConfig.Instance.GetPropertyValue<object>(key)?.ToString()?.ToLower() ?? string.Empty;
        }
        catch (Exception ex)
        {
            logger.Warn($"{nameof(GetClientInfo)}: get {key} is error", ex);
            return string.Empty;
        }
    }

    public void ChangeIndustry(string industry)
    {
        _ = Task.Run(() =>
        {
            try
            {
                IndustryChangedAction?.Invoke(industry);
            }
            catch (Exception ex)
            {
                logger.Warn($"{nameof(IndustryChangedAction)} is error", ex);
            }
        });
    }
}
