/*
 * Defines a dialog view model that adds no members of its own and only hands its Unity container
 * to the DialogViewModel base.
 */
using SolsaTec.Wpf.Controls.Dialogs;
using Unity;

namespace SolsaTec.Wpf.ViewModels.Dialogs
{
    public class WifiAccessRequestDialogViewModel : DialogViewModel
    {
        public WifiAccessRequestDialogViewModel(IUnityContainer container) : base(container)
        {
        }
    }
}
