using System;

namespace SolsaTec.Wpf.Infrastructure.ViewModels
{
    /// <summary>Gives a view its view model of the given type.</summary>
    public interface IViewModelResolver
    {
        object Resolve(object view, Type viewModelType);
    }
}
