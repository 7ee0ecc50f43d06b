using Prism.Events;

namespace Downstream
{
    // The GUI events SandboxManager and StatusPipeServer publish through
    // RenleniaInteractor.EventAggregator. No project in the tree defines them (010's
    // Renlenia.Common.PubSubEvents has UpdateRecentTabEvent and LightAppInstalledEvent only); the
    // WPF views that would subscribe are not built. Payload-less, as they are published.

    /// <summary>The list of sync folders changed (bound, unbound, moved).</summary>
    public class UpdateSandboxListEvent : PubSubEvent { }

    /// <summary>The shell extension asked for the main window's recent-changes tab.</summary>
    public class OpenRencentTabEvent : PubSubEvent { }

    /// <summary>The shell extension asked for the recommendations tab.</summary>
    public class OpenRecommendTabEvent : PubSubEvent { }

    /// <summary>The shell extension asked for the settings view.</summary>
    public class OpenSettingsViewEvent : PubSubEvent { }

    /// <summary>The shell extension asked for the account view.</summary>
    public class OpenAccountViewEvent : PubSubEvent { }
}
