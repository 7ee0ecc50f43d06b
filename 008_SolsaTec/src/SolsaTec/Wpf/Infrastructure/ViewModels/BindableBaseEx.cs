/*
 * Extends Prism's BindableBase so that PropertyChanged can be raised for one property whenever the
 * observed property paths change.
 */
using SolsaTec.Wpf.Infrastructure.PropertyObservers;
using Prism.Mvvm;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolsaTec.Wpf.Infrastructure.ViewModels
{
    public abstract class BindableBaseEx : BindableBase, INotifyPropertyChanged
    {
        protected BindableBaseEx() {}
        /// <summary>
        /// This method is virtual, so derived view models can intercept every notification sent
        /// through Make.
        /// </summary>
        public virtual void NotifyPropertyChanged(
            string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        protected ObserverAction Make(string propertyName)
        {
            // The returned ObserverAction still needs Observe calls before anything triggers this
            // notification.
            return new ObserverAction(() => NotifyPropertyChanged(propertyName));
        }
    }
}
