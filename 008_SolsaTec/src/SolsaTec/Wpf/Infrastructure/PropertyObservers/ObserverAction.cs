/*
 * Collects property paths whose changes should all run one shared callback, which a condition can
 * optionally gate. Calls to Observe can be chained, and When wraps whatever action is current at
 * that moment.
 */
using EmbeddedAttributes;
using SolsaTec.Wpf.Infrastructure.PropertyObservers;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SolsaTec.Wpf.Infrastructure.PropertyObservers
{
    public class ObserverAction
    {
        private readonly ActionHolder _chain;
        private readonly HashSet<string> _properties = new HashSet<string>();

        public ObserverAction(Action action)
        {
            _chain = new ActionHolder(action);
        }

        public ObserverAction Observe<T>(Expression<Func<T>> propertyExpression)
        {
            // Duplicates are detected by the expression's text, so the same path registered twice
            // is rejected.
            if (_properties.Contains(propertyExpression.ToString()))
            {
                throw new ArgumentException(
                    $"{propertyExpression} is already registered",
                    nameof(propertyExpression));
            }
            _properties.Add(propertyExpression.ToString());
            // Each observed path receives the same ActionHolder, so a later When also affects
            // paths that were observed earlier.
            PropertyPathObserver.Create(propertyExpression, _chain);
            return this;
        }

        public void When(Func<bool> predicate)
        {
            // Captures the current action, so repeated When calls nest and every predicate must
            // return true. A null predicate means the action never runs.
            var oldAction = _chain.Action;
            _chain.Action = () => { if (predicate?.Invoke() == true) oldAction?.Invoke(); };
        }
    }
}
