using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Common.Commands
{
    /// <summary>
    /// A command built by CreateCommand or LoadingCommand. It reports while it runs and can be
    /// told to re-evaluate its can-execute condition.
    /// </summary>
    public interface ICommandAdapter : ICommand, INotifyPropertyChanged
    {
        /// <summary>
        /// True from the start of an execution until its task has finished.
        /// </summary>
        bool IsExecuting { get; }

        /// <summary>
        /// Re-evaluates the can-execute condition whenever the named property changes.
        /// </summary>
        ICommandAdapter ObservesProperty<T>(Expression<Func<T>> propertyExpression);

        void RaiseCanExecuteChanged();

        /// <summary>
        /// Runs the command and completes when its handler has finished.
        /// </summary>
        Task ExecuteAsync(object parameter);
    }
}
