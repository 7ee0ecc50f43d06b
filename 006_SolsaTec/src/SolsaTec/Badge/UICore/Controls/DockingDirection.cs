/*
 * Four docking edges, Left through Bottom, numbered zero to three.
 */
namespace SolsaTec.Badge.UICore.Controls
{
    public enum DockingDirection
    {
        Left, Top, Right, Bottom
    }
}
