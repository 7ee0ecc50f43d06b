/*
 * Visual states of a control: normal, hovered, or pressed.
 */
using System.CodeDom.Compiler;
using System.Windows.Forms;

namespace SolsaTec.GUI.UI {
    public enum HoverState {
        Normal,
        Hover,
        Press
    }
}
