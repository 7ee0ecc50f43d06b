/*
 * Listens on a named pipe and turns each incoming request frame into either a callback on the UI
 * thread or an application restart. The base server passes each request to ProcessRequest, which
 * checks the frame, picks a handler from the frame's code byte, decodes the body as text when that
 * code carries an argument, and queues the handler on the owning control with BeginInvoke.
 * Subscribers attach through five events, and each event is backed by one of the callback fields.
 * Each accepted request is answered with an empty frame that carries the request's magic number
 * and the value 225, without waiting for the handler to run.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;
using SolsaTec.GUI;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using SolsaTec.NamedPipeClient;

namespace App.Resources
{
  internal class UpgradePipeServer : AbstractNamedPipeServer
  {
    public const string PipeName = "\\\\.\\pipe\\NSExternalInterfacePipe";

    private static ILog Log = LogManager.GetLogger(
      typeof (UpgradePipeServer));

    /// <summary>
    /// Request codes are matched against the frame's Code byte; the values 32 to 37 each select one
    /// branch in ProcessRequest, and any other code is rejected with an exception.
    /// </summary>
    private const byte _startRecover = 32;
    private const byte _startClosingItem = 33;
    private const byte _startOpenSettings = 34;
    private const byte _startNSManager = 35;
    private const byte _startUnZipDesktopAssembly = 36;
    private const byte _restart = 37;
    /// <summary>
    /// Bodies are decoded as UTF-16 (Encoding.Unicode), two bytes per character, so a 10-byte body
    /// yields a 5-character string; senders must encode text the same way.
    /// </summary>
    private static readonly Encoding MessageEncoding = Encoding.Unicode;

    public delegate void NoArgHandler();

    /// <summary>
    /// Callbacks are queued onto this control's thread, and they are skipped once the control is
    /// disposed.
    /// </summary>
    private readonly Control _control;
    private NoArgHandler _startRecoverCallback;
    private Action<String> _startClosingItemCallback;
    private Action<String> _startOpenSettingsCallback;
    private Action<String> _startNSManagerCallback;
    private Action<String> _startUnZipDesktopAssemblyCallback;

    public UpgradePipeServer(Control control)
      : base(StringTable.DecodeString(5085))
    {
      Control form = Preconditions.CheckNotNull(control, StringTable.DecodeString(5150));
      this._control = control;
    }

    /// <summary>
    /// Each add and remove reads the current delegate, builds the combined or reduced delegate, and
    /// retries if another thread changed the field in the meantime, so concurrent subscriptions are
    /// not lost and no lock is needed. This event feeds the code 32 callback.
    /// </summary>
    public event NoArgHandler Refreshed
    {
      add
      {
        NoArgHandler a, b;
        do
        {
          a = _startRecoverCallback;
          NoArgHandler c = (NoArgHandler) Delegate.Combine(a, value);
          b = Interlocked.CompareExchange(ref _startRecoverCallback, c, a);
        } while (b != a);
      }
      remove
      {
        NoArgHandler a, b;
        do
        {
          a = _startRecoverCallback;
          NoArgHandler c = (NoArgHandler) Delegate.Remove(a, value);
          b = Interlocked.CompareExchange(ref _startRecoverCallback, c, a);
        } while (b != a);
      }
    }

    /// <summary>
    /// Same compare-and-swap pattern; this event feeds the code 33 callback.
    /// </summary>
    public event Action<String> FirstNotified
    {
      add
      {
        Action<String> a, b;
        do
        {
          a = _startClosingItemCallback;
          Action<String> c = (Action<String>) Delegate.Combine(a, value);
          b = Interlocked.CompareExchange(ref _startClosingItemCallback, c, a);
        } while (b != a);
      }
      remove
      {
        Action<String> a, b;
        do
        {
          a = _startClosingItemCallback;
          Action<String> c = (Action<String>) Delegate.Remove(a, value);
          b = Interlocked.CompareExchange(ref _startClosingItemCallback, c, a);
        } while (b != a);
      }
    }

    /// <summary>
    /// Feeds the code 34 callback.
    /// </summary>
    public event Action<String> SecondNotified
    {
      add
      {
        Action<String> a, b;
        do
        {
          a = _startOpenSettingsCallback;
          Action<String> c = (Action<String>) Delegate.Combine(a, value);
          b = Interlocked.CompareExchange(ref _startOpenSettingsCallback, c, a);
        } while (b != a);
      }
      remove
      {
        Action<String> a, b;
        do
        {
          a = _startOpenSettingsCallback;
          Action<String> c = (Action<String>) Delegate.Remove(a, value);
          b = Interlocked.CompareExchange(ref _startOpenSettingsCallback, c, a);
        } while (b != a);
      }
    }

    /// <summary>
    /// Feeds the code 35 callback.
    /// </summary>
    public event Action<String> ThirdNotified
    {
      add
      {
        Action<String> a, b;
        do
        {
          a = _startNSManagerCallback;
          Action<String> c = (Action<String>) Delegate.Combine(a, value);
          b = Interlocked.CompareExchange(ref _startNSManagerCallback, c, a);
        } while (b != a);
      }
      remove
      {
        Action<String> a, b;
        do
        {
          a = _startNSManagerCallback;
          Action<String> c = (Action<String>) Delegate.Remove(a, value);
          b = Interlocked.CompareExchange(ref _startNSManagerCallback, c, a);
        } while (b != a);
      }
    }

    /// <summary>
    /// Feeds the code 36 callback.
    /// </summary>
    public event Action<String> FourthNotified
    {
      add
      {
        Action<String> a, b;
        do
        {
          a = _startUnZipDesktopAssemblyCallback;
          Action<String> c = (Action<String>) Delegate.Combine(a, value);
          b = Interlocked.CompareExchange(ref _startUnZipDesktopAssemblyCallback, c, a);
        } while (b != a);
      }
      remove
      {
        Action<String> a, b;
        do
        {
          a = _startUnZipDesktopAssemblyCallback;
          Action<String> c = (Action<String>) Delegate.Remove(a, value);
          b = Interlocked.CompareExchange(ref _startUnZipDesktopAssemblyCallback, c, a);
        } while (b != a);
      }
    }

    /// <summary>
    /// Invalid frames and unknown codes throw instead of being answered. For other codes the reply
    /// is returned at once, because BeginInvoke only queues the handler and does not wait for it.
    /// </summary>
    protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
    {
      if (!request.IsValid())
        throw new ArgumentException(StringTable.DecodeString(4261));
      if (_control == null)
        return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 225);
      var body = request.Body;

      // The callback field is read once per request, so a handler subscribed after that read does
      // not see this request. args stays null for code 32, whose handler takes no parameters.
      Delegate handler = null;
      object[] args = null;
      switch (request.Code)
      {
        case _startRecover:
          handler = _startRecoverCallback;
          break;
        case _startClosingItem:
          var startClosingItemCommand = MessageEncoding.GetString(body);
          handler = _startClosingItemCallback;
          args = new object[] {startClosingItemCommand};
          break;
        case _startOpenSettings:
          var settingsCommand = MessageEncoding.GetString(body);
          handler = _startOpenSettingsCallback;
          args = new object[] {settingsCommand};
          break;
        case _startNSManager:
          var startNSManagerCommand = MessageEncoding.GetString(body);
          Log.DebugFormat(StringTable.DecodeString(4767), startNSManagerCommand);
          handler = _startNSManagerCallback;
          args = new object[] {startNSManagerCommand};
          break;
        case _startUnZipDesktopAssembly:
          string destDir = MessageEncoding.GetString(body);

          Log.Debug(StringTable.DecodeString(4832) + destDir);

          handler = _startUnZipDesktopAssemblyCallback;
          args = new object[] {destDir};
          break;
        // Restart has no handler; it only schedules the exit and still returns the empty reply
        // frame.
        case _restart:
          Log.Info(StringTable.DecodeString(4891));
          ScheduleRestart();
          break;
        default:
          throw new ArgumentException(StringTable.DecodeString(4324));
      }

      // When nobody has subscribed, the field is null, so the request is acknowledged but nothing
      // runs.
      if (handler != null)
        if (!_control.IsDisposed)
          _control.BeginInvoke(handler, args);
      return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 225);
    }

    /// <summary>
    /// Returns right away so that ProcessRequest can send its reply; the exit happens later on a
    /// thread-pool thread.
    /// </summary>
    private static void ScheduleRestart()
    {
      RenleniaGUI.Instance.AsyncShowBalloonMsg(
        ToolTipIcon.Info,
        LocalizedResources.NOTIFYICON_BALLONTIP_TITLE_ABOUT_TO_RESTART,
        LocalizedResources.NOTIFYICON_BALLONTIP_TEXT_ABOUT_TO_RESTART_TO_UPGRADE,
        null);

      ThreadPool.QueueUserWorkItem((state) =>
        {
          // Six seconds lets the balloon notice stay visible before the process goes away.
          Thread.Sleep(6000);    /* wait a few seconds until RenleniaGUI shows message on BalloonTip */
          // A replacement client is requested before Environment.Exit ends this process with exit
          // code 0.
          WatchDogClient.Instance.ExitAndStartNewClient();
          Environment.Exit(0);
        });
    }
  }
}
