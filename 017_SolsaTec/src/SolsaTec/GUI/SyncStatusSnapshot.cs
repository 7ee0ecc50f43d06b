/*
 * Holds one immutable tray status made of an icon state, a message, an optional click action and
 * an action key. The message is kept as a factory and rebuilt on every read of Message, so the
 * text can reflect state at the moment it is shown. FromMessage wraps a fixed string instead.
 */
using System;

namespace SolsaTec.GUI
{
  public sealed class SyncStatusSnapshot
  {
    /// <summary>
    /// Shared by Empty. It has a Syncing icon, empty text, no action and an empty key.
    /// </summary>
    private static readonly SyncStatusSnapshot emptySnapshot =
        new SyncStatusSnapshot(NotifyIconStatus.Syncing, () => string.Empty, null, "");

    private readonly NotifyIconStatus iconStatus;
    private readonly Func<string> messageFactory;
    private readonly Action primaryAction;
    private readonly string actionKey;

    public SyncStatusSnapshot(NotifyIconStatus iconStatus,
                              Func<string> messageFactory,
                              Action primaryAction = null,
                              string actionKey = "")
    {
      this.iconStatus = iconStatus;
      // A null factory or key becomes empty, so Message and ActionKey never return null, while
      // primaryAction may stay null.
      this.messageFactory = messageFactory ?? (() => string.Empty);
      this.primaryAction = primaryAction;
      this.actionKey = actionKey ?? string.Empty;
    }

    public static SyncStatusSnapshot Empty
    {
      get
      {
        return emptySnapshot;
      }
    }

    public NotifyIconStatus IconStatus
    {
      get
      {
        return this.iconStatus;
      }
    }

    public Func<string> MessageFactory
    {
      get
      {
        return this.messageFactory;
      }
    }

    public string Message
    {
      get
      {
        // The result is not cached, so each read invokes the factory again.
        return this.MessageFactory();
      }
    }

    public Action PrimaryAction
    {
      get
      {
        return this.primaryAction;
      }
    }

    public string ActionKey
    {
      get
      {
        return this.actionKey;
      }
    }

    public static SyncStatusSnapshot FromMessage(NotifyIconStatus iconStatus,
                                                 string message,
                                                 Action primaryAction = null,
                                                 string actionKey = "")
    {
      // Captures the string in a lambda, so a null message reads as empty.
      return new SyncStatusSnapshot(
          iconStatus,
          () => message ?? string.Empty,
          primaryAction,
          actionKey);
    }
  }
}
