/*
 * A wizard step view model that adds no behavior beyond passing the Unity container to its base.
 */
namespace SolsaTec.Wpf.ViewModels.Dialogs.SyncFolderWizard {
    using SolsaTec.Wpf.Controls.Dialogs;
    using Unity;

    internal class CompletedWizardDialogViewModel : WizardableDialogViewModel<object> {
        #region Ctor

        public CompletedWizardDialogViewModel(IUnityContainer container)
                : base(container) {
        }

        #endregion Ctor

        /// <summary>
        /// Entering this step does nothing, and the parameter is ignored.
        /// </summary>
        public override void OnEntering(object parameter) {
        }
    }
}
