using System.Drawing;
using App.Resources;

namespace SolsaTec
{
    /// <summary>
    /// Window icons: the client's own icon (customizable through CustomizationManager), which the
    /// file-history window uses as well.
    /// </summary>
    internal static class RenleniaIcons
    {
        internal static Icon FILEHISTORY
        {
            get { return GetAppIconResource(); }
        }

        internal static Icon GetAppIconResource()
        {
            return CustomizationManager.Instance.GetIcon(StringTable.DecodeString(28069));
        }
    }
}
