using Prism.Events;

namespace Renlenia.Common.PubSubEvents
{
    /// <summary>
    /// The Eagle plug-in's library settings changed on disk; carries no payload (017 EagleIntegration).
    /// </summary>
    public class RefreshEagleLibrariesEvent : PubSubEvent { }
}
