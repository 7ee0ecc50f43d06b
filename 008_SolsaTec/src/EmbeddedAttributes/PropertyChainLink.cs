using System;
using System.ComponentModel;
using System.Reflection;

namespace EmbeddedAttributes
{
    /// <summary>
    /// One property of an observed path (() =&gt; this.A.B): listens to PropertyChanged on the object
    /// that holds the property, runs the shared action when that property changes, and moves the
    /// next link onto the property's new value.
    /// </summary>
    internal class PropertyChainLink
    {
        private readonly ActionHolder _chain;
        private INotifyPropertyChanged _host;

        public PropertyChainLink(string propertyName, ActionHolder chain)
        {
            PropertyName = propertyName;
            _chain = chain;
        }

        public string PropertyName { get; }

        public PropertyChainLink Next { get; set; }

        /// <summary>
        /// Starts listening on host (a previous host is released) and hands the property's current
        /// value on to the next link.
        /// </summary>
        public void Initialize(INotifyPropertyChanged host)
        {
            if (_host != null)
            {
                _host.PropertyChanged -= OnHostPropertyChanged;
            }
            _host = host;
            if (_host != null)
            {
                _host.PropertyChanged += OnHostPropertyChanged;
            }
            Next?.Initialize(GetValue() as INotifyPropertyChanged);
        }

        private object GetValue()
        {
            if (_host == null) return null;
            var property = _host.GetType().GetProperty(PropertyName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return property?.GetValue(_host);
        }

        private void OnHostPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty name means every property changed.
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != PropertyName) return;
            Next?.Initialize(GetValue() as INotifyPropertyChanged);
            _chain.Action?.Invoke();
        }
    }
}
