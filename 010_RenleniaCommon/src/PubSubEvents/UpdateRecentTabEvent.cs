using Prism.Events;

namespace Renlenia.Common.PubSubEvents
{
    /// <summary>
    /// Published after the recent-files data changed; subscribers refresh the Recent tab.
    /// </summary>
    public class UpdateRecentTabEvent : PubSubEvent { }
}
