using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SolsaTec.Badge.UICore.Controls
{
    /// <summary>
    /// A popup that stays beside its target when the target's window moves (a plain Popup keeps
    /// its first screen position).
    /// </summary>
    public class PopupEx : Popup
    {
        private Window _owner;

        public PopupEx()
        {
            Opened += (s, e) => AttachOwner();
            Closed += (s, e) => DetachOwner();
        }

        private void AttachOwner()
        {
            DetachOwner();
            _owner = PlacementTarget != null ? Window.GetWindow(PlacementTarget) : null;
            if (_owner != null) _owner.LocationChanged += OnOwnerMoved;
        }

        private void DetachOwner()
        {
            if (_owner != null) _owner.LocationChanged -= OnOwnerMoved;
            _owner = null;
        }

        /// <summary>Changing the offset makes the popup place itself again.</summary>
        private void OnOwnerMoved(object sender, EventArgs e)
        {
            var offset = HorizontalOffset;
            HorizontalOffset = offset + 1;
            HorizontalOffset = offset;
        }
    }
}
