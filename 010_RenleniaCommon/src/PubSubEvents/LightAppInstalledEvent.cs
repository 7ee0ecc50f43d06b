/*
 * A Prism event with no payload, so subscribers receive no arguments.
 */
using Prism.Events;

namespace Renlenia.Common.PubSubEvents
{
    public class LightAppInstalledEvent : PubSubEvent { }
}
