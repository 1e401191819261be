/*
 * Turns plain or asynchronous handlers, with or without a typed parameter, into CommandAdapter
 * instances. The synchronous overloads wrap the action in one that returns a completed task and
 * forward to the asynchronous overloads, which alone construct the adapter. The typed overloads
 * convert the untyped command parameter before every call to execute or canExecute. The context
 * only selects these extension methods; none of its state is read.
 */
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Common.Commands
{
    /// <summary>
    /// Builds the commands of view models, pages and components.
    /// </summary>
    public static class CommandExecutionContextExtensions
    {
        public static ICommandAdapter CreateCommand(this ICommandExecutionContext context, Func<Task> execute, Func<bool> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            // The command parameter is discarded, and a null canExecute stays null, so
            // CommandAdapter blocks the command only while a run is in progress.
            return new CommandAdapter(_ => execute(), canExecute == null ? null : _ => canExecute());
        }

        public static ICommandAdapter CreateCommand(this ICommandExecutionContext context, Action execute, Func<bool> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            return context.CreateCommand(
                () =>
                {
                    execute();
                    return Task.CompletedTask;
                },
                canExecute);
        }

        public static ICommandAdapter CreateCommand<T>(this ICommandExecutionContext context, Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            // Each delegate converts the parameter on its own call, so the same parameter is
            // converted once in CanExecute and again in Execute.
            return new CommandAdapter(
                parameter => execute(ConvertParameter<T>(parameter)),
                canExecute == null ? null : parameter => canExecute(ConvertParameter<T>(parameter)));
        }

        public static ICommandAdapter CreateCommand<T>(this ICommandExecutionContext context, Action<T> execute, Func<T, bool> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            return context.CreateCommand<T>(
                parameter =>
                {
                    execute(parameter);
                    return Task.CompletedTask;
                },
                canExecute);
        }

        /// <summary>
        /// A missing parameter becomes the default of T; a XAML string such as "True" is converted
        /// to a value type.
        /// </summary>
        private static T ConvertParameter<T>(object parameter)
        {
            if (parameter is T value)
            {
                return value;
            }

            if (parameter == null)
            {
                return default;
            }

            // A nullable target converts to its underlying type: for T = int? and the string "5",
            // targetType is int, ChangeType gives 5, and the cast unboxes it as int?. Invariant
            // culture makes "1.5" parse the same on every device.
            var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (parameter is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType))
            {
                return (T)Convert.ChangeType(parameter, targetType, System.Globalization.CultureInfo.InvariantCulture);
            }

            // Any other parameter is cast directly and throws InvalidCastException when the types
            // do not match.
            return (T)parameter;
        }
    }
}
