/*
 * Wraps one bindable Value that can be reloaded from an optional getter. The constructor loads it
 * once.
 */
using System;
using Prism.Mvvm;

namespace SolsaTec.Wpf.Infrastructure.ViewModels
{
    public class BindableValue<T> : BindableBase
    {
        private T _value;
        private readonly Func<T> _getter;

        public BindableValue(Func<T> getter = null)
        {
            _getter = getter;
            Refresh();
        }

        public T Value
        {
            get => _value;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set => SetProperty(ref _value, value);
        }

        public void Refresh()
        {
            // Without a getter, Refresh does nothing and Value changes only through its setter.
            if (_getter != null) Value = _getter();
        }
    }
}
