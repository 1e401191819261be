// Stands in for Prism.Core's PropertyObserver: follows a property path such as
// () => this.A.B and calls an action when any property on the path changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Prism.Commands
{
    internal sealed class PropertyObserver
    {
        private readonly Action action;

        private PropertyObserver(Expression propertyExpression, Action action)
        {
            this.action = action;
            var names = new Stack<string>();
            var current = propertyExpression;
            while (current is MemberExpression member)
            {
                names.Push(member.Member.Name);
                current = member.Expression;
            }

            if (current is not ConstantExpression constant)
            {
                throw new NotSupportedException($"Only a property path on an object, such as () => this.Property, can be observed: {propertyExpression}.");
            }

            var root = constant.Value;
            if (names.Count > 0 && constant.Type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
            {
                // () => local.Property: the first member is the closure's field that holds the object.
                var field = constant.Type.GetField(names.Pop(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                root = field?.GetValue(constant.Value);
            }

            var node = new Node(names.ToArray(), 0, action);
            // When the root object does not implement INotifyPropertyChanged, this stub subscribes
            // to nothing and never reports a change; Prism's PropertyObserver throws
            // InvalidOperationException for such an object.
            node.Attach(root as INotifyPropertyChanged);
        }

        public static PropertyObserver Observes<T>(Expression<Func<T>> propertyExpression, Action action)
            => new PropertyObserver(propertyExpression.Body, action);

        private sealed class Node
        {
            private readonly string[] path;
            private readonly int index;
            private readonly Action action;
            private INotifyPropertyChanged source;
            private Node next;

            public Node(string[] path, int index, Action action)
            {
                this.path = path;
                this.index = index;
                this.action = action;
            }

            public void Attach(INotifyPropertyChanged newSource)
            {
                if (source != null)
                {
                    source.PropertyChanged -= OnPropertyChanged;
                }

                source = newSource;
                if (source != null)
                {
                    source.PropertyChanged += OnPropertyChanged;
                }

                AttachNext();
            }

            private void AttachNext()
            {
                if (index + 1 >= path.Length)
                {
                    return;
                }

                next ??= new Node(path, index + 1, action);
                var property = source?.GetType().GetProperty(path[index], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                next.Attach(property?.GetValue(source) as INotifyPropertyChanged);
            }

            private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == path[index])
                {
                    AttachNext();
                    action();
                }
            }
        }
    }
}
