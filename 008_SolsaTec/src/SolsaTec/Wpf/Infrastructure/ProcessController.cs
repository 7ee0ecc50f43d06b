/*
 * Keeps a single running instance per named system event and shuts the WPF application down.
 * CheckSingleton calls IsDuplicateInstance, which creates or opens a named manual-reset event.
 * When that event already exists, it activates the earlier window or asks the pipe client to open
 * the main window, then shuts this process down. The first instance keeps the handle in a shared
 * static field until Clear signals and closes it. ShutdownAsync wraps CriticalShutdownAsync, which
 * posts Application shutdown to the captured context and force-exits after three seconds.
 */
using log4net;
using SolsaTec.NamedPipeClient;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable HeuristicUnreachableCode

namespace SolsaTec.Wpf.Infrastructure;

public static class ProcessController
{
    private static volatile EventWaitHandle _eventWaitHandle;
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ProcessController));
    /// <summary>
    /// Captured when the class is first initialized, so Shutdown is posted to whatever context was
    /// current then; WPF requires that to be the UI thread.
    /// </summary>
    private static readonly SynchronizationContext _syncContext = SynchronizationContext.Current;

    /// <summary>
    ///     收到重复启动时调用（底层使用Win32API实现）
    /// </summary>
    public static bool CheckSingleton(string eventName, Lazy<IntPtr> lazyWindowHandle)
    {
        if (IsDuplicateInstance(eventName))
        {
            Logger.Warn("本应用已经启动");
            var windowHandle = lazyWindowHandle.Value;
            if (WindowExtensions.IsWindow(windowHandle))
            {
                WindowExtensions.ActivateWindow(windowHandle);
            }
            else
            {
                ExternalInterfacePipeClient.Instance.OpenMainWindow();
            }

            Application.Current.Shutdown(); // 强行退出
            return false;
        }

        return true;
    }

    public static bool IsDuplicateInstance(string eventName)
    {
        bool createNew;
        try
        {
            _eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out createNew);
        }
        catch (UnauthorizedAccessException)
        {
            // Access denied means the event exists but was created under another security context,
            // so it still counts as a running instance.
            return true;
        }
        catch (Exception e)
        {
            Logger.Fatal("启动失败：", e);
            // Any other failure is logged and treated as no earlier instance, so startup
            // continues.
            return false;
        }

        if (!createNew)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("本应用已经启动");
            _eventWaitHandle.Close();
            return true;
        }

        return false;
    }

    public static void Clear()
    {
        if (_eventWaitHandle != null && !_eventWaitHandle.SafeWaitHandle.IsClosed)
        {
            _eventWaitHandle?.Set();
            _eventWaitHandle?.Close();
        }
    }


    public static async Task ShutdownAsync()
    {
        try
        {
            await CriticalShutdownAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Logger.Error("关闭服务异常, reason: ", e);
        }
    }

    public static async Task CriticalShutdownAsync()
    {
        _syncContext.Post(_ => { Application.Current.Shutdown(); }, default);
        await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
        Environment.Exit(0);
    }
}
