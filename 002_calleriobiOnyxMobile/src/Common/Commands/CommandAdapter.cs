using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Prism.Commands;

namespace callerio.biOnyx.Mobile.Common.Commands
{
    /// <summary>
    /// Runs an asynchronous handler as a command. While a run is in progress the command reports
    /// <see cref="IsExecuting"/>, cannot execute, and ignores further calls to Execute, so a second
    /// tap does not start the handler twice. Property observation is delegated to a Prism
    /// <see cref="DelegateCommand"/>.
    /// </summary>
    public sealed class CommandAdapter : ICommandAdapter
    {
        private readonly Func<object, Task> execute;
        private readonly Func<object, bool> canExecute;
        private readonly DelegateCommand observer;
        private bool isExecuting;

        public CommandAdapter(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;

            // The inner command only watches the observed properties; its change events are
            // passed on as this command's.
            this.observer = new DelegateCommand(() => { });
            this.observer.CanExecuteChanged += (sender, e) => this.RaiseCanExecuteChanged();
        }

        public event EventHandler CanExecuteChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsExecuting
        {
            get => this.isExecuting;
            private set
            {
                if (this.isExecuting == value)
                {
                    return;
                }

                this.isExecuting = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsExecuting)));
                this.RaiseCanExecuteChanged();
            }
        }

        public bool CanExecute(object parameter)
        {
            return !this.IsExecuting && (this.canExecute == null || this.canExecute(parameter));
        }

        public async void Execute(object parameter)
        {
            await this.ExecuteAsync(parameter).ConfigureAwait(true);
        }

        /// <summary>
        /// Runs the handler and completes when it has finished; nothing runs while the command
        /// cannot execute, which includes a run already in progress.
        /// </summary>
        public async Task ExecuteAsync(object parameter)
        {
            if (!this.CanExecute(parameter))
            {
                return;
            }

            this.IsExecuting = true;
            try
            {
                await this.execute(parameter).ConfigureAwait(true);
            }
            finally
            {
                this.IsExecuting = false;
            }
        }

        public ICommandAdapter ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            this.observer.ObservesProperty(propertyExpression);
            return this;
        }

        public void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
