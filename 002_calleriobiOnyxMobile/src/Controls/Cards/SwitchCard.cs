/*
 * Builds a row of a styled header label that fills the width and a Switch bound two ways to
 * IsToggled. The Switch's Toggled event is the only place the command runs, so the command follows
 * every change of the switch state.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card with a header and a switch; toggling runs the command with CommandParameter, or with
    /// the switch's new state when no parameter is set.
    /// </summary>
    public class SwitchCard : ContentCard
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(string), typeof(SwitchCard));

        public static readonly BindableProperty HeaderStyleProperty =
            BindableProperty.Create(nameof(HeaderStyle), typeof(Style), typeof(SwitchCard));

        /// <summary>
        /// TwoWay by default, so a toggle by the user updates the bound model value.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(SwitchCard), false, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwitchCard));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SwitchCard));

        public SwitchCard()
        {
            // FillAndExpand on the header pushes the switch to the end of the row.
            var header = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            header.SetBinding(Label.TextProperty, new Binding(nameof(this.Header), source: this));
            // HeaderStyle applies to the header label only; with no style set, the label keeps its
            // defaults.
            header.SetBinding(VisualElement.StyleProperty, new Binding(nameof(this.HeaderStyle), source: this));
            var toggle = new Switch { VerticalOptions = LayoutOptions.Center };
            toggle.SetBinding(Switch.IsToggledProperty, new Binding(nameof(this.IsToggled), BindingMode.TwoWay, source: this));
            // Toggled fires whenever the switch's IsToggled changes, including when the model sets
            // IsToggled through the binding, so the command runs for those changes too.
            toggle.Toggled += (sender, e) =>
            {
                // Example: switching from off to on with no CommandParameter passes a boxed true.
                var parameter = this.CommandParameter ?? e.Value;
                // A null command or a CanExecute of false leaves the switch toggled but runs
                // nothing.
                if (this.Command?.CanExecute(parameter) == true)
                {
                    this.Command.Execute(parameter);
                }
            };
            // Horizontal row: the header first, the switch after it.
            this.Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { header, toggle } };
        }

        public string Header
        {
            get => (string)this.GetValue(HeaderProperty);
            set => this.SetValue(HeaderProperty, value);
        }

        public Style HeaderStyle
        {
            get => (Style)this.GetValue(HeaderStyleProperty);
            set => this.SetValue(HeaderStyleProperty, value);
        }

        public bool IsToggled
        {
            get => (bool)this.GetValue(IsToggledProperty);
            set => this.SetValue(IsToggledProperty, value);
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
    }
}
