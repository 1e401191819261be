// Stands in for Prism.Core's DelegateCommandBase: an ICommand whose CanExecuteChanged is raised on
// request or when an observed property changes.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>The base of the delegate commands.</summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly HashSet<string> observedPropertiesExpressions = new HashSet<string>();
        private readonly SynchronizationContext synchronizationContext;

        protected DelegateCommandBase()
        {
            synchronizationContext = SynchronizationContext.Current;
        }

        public virtual event EventHandler CanExecuteChanged;

        /// <summary>Raises CanExecuteChanged, on the context the command was made on.</summary>
        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }

            if (synchronizationContext != null && synchronizationContext != SynchronizationContext.Current)
            {
                synchronizationContext.Post(_ => handler.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                handler.Invoke(this, EventArgs.Empty);
            }
        }

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        /// <summary>Raises CanExecuteChanged whenever the property the expression names changes.</summary>
        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            if (!observedPropertiesExpressions.Add(propertyExpression.ToString()))
            {
                throw new ArgumentException($"{propertyExpression} is already being observed.", nameof(propertyExpression));
            }

            PropertyObserver.Observes(propertyExpression, RaiseCanExecuteChanged);
        }
    }
}
