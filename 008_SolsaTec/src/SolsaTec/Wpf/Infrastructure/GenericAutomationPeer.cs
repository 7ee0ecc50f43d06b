/*
 * An automation peer that also exposes visual descendants that lack a peer of their own, by
 * walking the visual tree below the owner. Its class name is the owner's runtime type name.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;

namespace SolsaTec.Wpf.Infrastructure
{
    public class GenericAutomationPeer : UIElementAutomationPeer
    {
        public GenericAutomationPeer(UIElement owner) : base(owner)
        {
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var children = base.GetChildrenCore();
            // The result of base.GetChildrenCore may be null. In that case nothing is added and
            // null is returned.
            children?.AddRange(GetChildPeers(Owner));
            return children;
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        /// <summary>
        /// Walks depth-first. A child that yields a peer is added and not searched further, and a
        /// child without one is skipped while its own children are searched. So in owner, panel
        /// without a peer, button, the button's peer lands directly in the list.
        /// </summary>
        static List<AutomationPeer> GetChildPeers(DependencyObject element)
        {
            var peers = new List<AutomationPeer>();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as UIElement;
                if (child != null)
                {
                    var peer = UIElementAutomationPeer.CreatePeerForElement(child);

                    if (peer != null)
                    {
                        peers.Add(peer);
                    }
                    else
                    {
                        peers.AddRange(GetChildPeers(child));
                    }
                }

            }
            return peers;
        }
    }
}
