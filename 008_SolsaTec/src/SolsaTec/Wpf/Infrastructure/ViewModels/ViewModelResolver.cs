/*
 * Resolves view models from a Unity container, then runs configuration callbacks that were
 * registered for matching view and view-model types. Container must be set before Resolve is
 * called.
 */
using System;
using System.Windows;
using Unity;

namespace SolsaTec.Wpf.Infrastructure.ViewModels
{
    public class ViewModelResolver : IViewModelResolver
    {
        private Action<FrameworkElement, object> _configs;
        public IUnityContainer Container { get; set; }

        public object Resolve(object view, Type viewModelType)
        {
            var viewModel = Container.Resolve(viewModelType);
            // A view that is not a FrameworkElement gets its view model without any configuration.
            if (view is FrameworkElement element)
            {
                _configs?.Invoke(element, viewModel);
            }
            return viewModel;
        }

        public ViewModelResolver IfInheritsFrom<TViewModel>(
            Action<FrameworkElement, TViewModel> configuration)
        {
            return IfInheritsFrom<FrameworkElement, TViewModel>(configuration);
        }

        public ViewModelResolver IfInheritsFrom<TView, TViewModel>(
            Action<TView, TViewModel> configuration) where TView : FrameworkElement
        {
            var config = _configs;
            // Each registration wraps the previous delegate. Callbacks therefore run in
            // registration order, and each one runs only when both the view and the view model
            // match its types.
            _configs = (view, viewModel) =>
            {
                config?.Invoke(view, viewModel);
                if (view is TView fe && viewModel is TViewModel vm)
                {
                    configuration?.Invoke(fe, vm);
                }
            };
            return this;
        }
    }
}
