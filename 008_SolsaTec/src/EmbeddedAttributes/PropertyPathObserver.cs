/*
 * Turns a property-path lambda into a chain of PropertyChainLink objects that all share one
 * ActionHolder. It then starts that chain on the object the path begins at. The constructor does
 * all of this work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace EmbeddedAttributes
{
    internal class PropertyPathObserver
    {
        private readonly ActionHolder _chain;
        private PropertyPathObserver(Expression expression, ActionHolder chain)
        {
            _chain = chain;
            Resolve(expression);
        }

        private void Resolve(Expression expression)
        {
            var propertyInfos = new Stack<string>();
            // Walks from the last member back to the root. For () => Model.Name inside a view
            // model, the stack receives Name and then Model.
            while (expression is MemberExpression memberExpression)
            {
                expression = memberExpression.Expression;
                propertyInfos.Push(memberExpression.Member.Name);
            }
            // The walk must end at a constant, such as the captured this, because its value is the
            // object the chain starts on.
            if (!(expression is ConstantExpression constantExpression))
            {
                throw new NotSupportedException("关系表达式不为约束表达式");
            }
            // Pop yields the root-most name, Model in the example, which becomes the head. If the
            // body has no member access, the stack is empty and Pop throws.
            var host = new PropertyChainLink(propertyInfos.Pop(), _chain);
            var p = host;
            // Enumerating the stack continues in pop order, so Model is linked to Name.
            foreach (var propertyInfo in propertyInfos)
            {
                var next = new PropertyChainLink(propertyInfo, _chain);
                p.Next = next;
                p = next;
            }
            var value = constantExpression.Value as INotifyPropertyChanged;
            if (value == null)
            {
                throw new InvalidOperationException(
                    "经过属性变化链表达式时的所返回的值需决为“INotifyPropertyChanged”的类型，" +
                    $"而“{host.PropertyName}”属性所返回的属性值类型不为“INotifyPropertyChanged”。");
            }
            host.Initialize(value);
        }

        public static PropertyPathObserver Create<T>(
            Expression<Func<T>> propertyExpression,
            ActionHolder chain)
        {
            return new PropertyPathObserver
            (
                propertyExpression.Body,
                chain
            );
        }
    }
}
