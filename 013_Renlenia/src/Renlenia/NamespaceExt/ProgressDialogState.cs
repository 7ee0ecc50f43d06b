/*
 * Lists three progress dialog states; Stopped is first, so it is the default.
 */
using System.Windows.Forms;

namespace Renlenia.NamespaceExt
{
    public enum ProgressDialogState
    {
        Stopped,
        Running,
        Paused
    }
}
