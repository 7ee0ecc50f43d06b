/*
 * Callback returning success as bool, with the produced BadgeState passed out.
 */
using SolsaTec.Badge.Models;

namespace SolsaTec.Badge.Plugins
{
    public delegate bool AddBadgeState(out BadgeState state);
}
