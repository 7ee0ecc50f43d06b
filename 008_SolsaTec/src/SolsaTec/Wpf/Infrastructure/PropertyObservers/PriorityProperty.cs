using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SolsaTec.Wpf.Infrastructure.ViewModels;

namespace SolsaTec.Wpf.Infrastructure.PropertyObservers
{
    public class PriorityProperty<T>
    {
        private Action<T> _setter; 
        private readonly List<Func<T>> _providers = 
            new List<Func<T>>();

        /// <summary>
        /// Providers are kept in insertion order; the same provider may be added more than once.
        /// </summary>
        public PriorityProperty<T> SetProvider(Func<T> provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException($"Argument \"provider\" can't be null.");
            }
            _providers.Add(provider);
            return this;
        }

        /// <summary>
        /// The expression must be assignable, such as () =&gt; this.Name; otherwise compiling the
        /// setter throws.
        /// </summary>
        public PriorityProperty<T> ForProperty(Expression<Func<T>> property)
        {
            if (property == null)
            {
                throw new ArgumentNullException($"Argument \"property\" can't be null.");
            }
            _setter = GetSetter(property);
            return this;
        }

        /// <summary>
        /// Providers are asked in insertion order, the first having the highest priority; the first
        /// value other than default(T) is written through the setter and returned. When none gives
        /// one, fallbackValue is returned and the property is left as it is.
        /// </summary>
        public T GetValue(T fallbackValue = default)
        {
            foreach (var provider in _providers)
            {
                var value = provider();
                if (EqualityComparer<T>.Default.Equals(value, default)) continue;
                _setter(value);
                return value;
            }
            return fallbackValue;
        }

        private static Action<T> GetSetter(Expression<Func<T>> expression)
        {
            // Builds (T p) => target = p from the property expression body.
            var paramExpression = Expression.Parameter(typeof(T));
            return Expression.Lambda<Action<T>>(
                Expression.Assign(expression.Body, paramExpression),
                paramExpression).Compile();
        }
    }
}
