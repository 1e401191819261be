/*
 * Turns a tap on the card into a run of its bound Command with CommandParameter. The constructor
 * attaches a tap recognizer that calls OnTapped, and subclasses override OnTapped to add their own
 * checks before calling the base. OnTapped checks the command, IsEnabled and CanExecute, then
 * either awaits an ICommandAdapter with the card dimmed or calls Execute directly.
 */
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Constants;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card that runs its command when tapped. While a command built by CreateCommand runs, the
    /// card is drawn dimmed unless DisableAutoOpacityHandlingOnCommandExecution is set.
    /// </summary>
    public class ClickCard : ContentCard
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ClickCard));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ClickCard));

        public static readonly BindableProperty DisableAutoOpacityHandlingOnCommandExecutionProperty =
            BindableProperty.Create(nameof(DisableAutoOpacityHandlingOnCommandExecution), typeof(bool), typeof(ClickCard), false);

        public ClickCard()
        {
            // The recognizer sits on the card itself, so a tap anywhere on it, content included,
            // reaches the virtual OnTapped.
            this.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.OnTapped) });
        }

        public ICommand Command
        {
            get => (ICommand)this.GetValue(CommandProperty);
            set => this.SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => this.GetValue(CommandParameterProperty);
            set => this.SetValue(CommandParameterProperty, value);
        }

        public bool DisableAutoOpacityHandlingOnCommandExecution
        {
            get => (bool)this.GetValue(DisableAutoOpacityHandlingOnCommandExecutionProperty);
            set => this.SetValue(DisableAutoOpacityHandlingOnCommandExecutionProperty, value);
        }

        /// <summary>
        /// Runs the command when it can execute, as a tap on the card does.
        /// </summary>
        protected virtual async void OnTapped()
        {
            // Command and parameter are read once, so the pair checked by CanExecute is the same
            // pair that runs after the await.
            var command = this.Command;
            var parameter = this.CommandParameter;
            if (command == null || !this.IsEnabled || !command.CanExecute(parameter))
            {
                return;
            }

            // Only an ICommandAdapter is awaited; any other ICommand runs synchronously and the
            // opacity is left alone.
            if (command is ICommandAdapter adapter && !this.DisableAutoOpacityHandlingOnCommandExecution)
            {
                // The current opacity is saved rather than assumed to be 1, so a card styled at
                // 0.8 returns to 0.8.
                double opacity = this.Opacity;
                this.Opacity = UIConstants.OpacityDeactivated;
                try
                {
                    // ConfigureAwait(true) resumes on the captured context, so the restore below
                    // runs where the opacity was first changed.
                    await adapter.ExecuteAsync(parameter).ConfigureAwait(true);
                }
                finally
                {
                    // In finally so the card is undimmed even when ExecuteAsync throws.
                    this.Opacity = opacity;
                }
            }
            else
            {
                command.Execute(parameter);
            }
        }
    }
}
