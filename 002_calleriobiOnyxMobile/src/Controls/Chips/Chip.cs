/*
 * Renders a Frame holding a label and an activity indicator in one Grid cell, and keeps their look
 * in step with its bindable properties. Every property that affects the look shares
 * OnAppearanceChanged. That callback recomputes the whole appearance from the current values
 * rather than patching only the value that changed. A tap flips IsChecked before the command runs,
 * so the command sees the new state.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    /// <summary>
    /// A small rounded label that is either checked or unchecked, each state with its own
    /// background and text colour. A tap toggles the state and then runs the command.
    /// </summary>
    public class Chip : Frame
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Chip), null, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// TwoWay by default, so the state flipped by a tap reaches the bound model.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(Chip), false, BindingMode.TwoWay, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty CheckedColorProperty =
            BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(Chip), Color.Default, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty UncheckedColorProperty =
            BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(Chip), Color.Default, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty CheckedTextColorProperty =
            BindableProperty.Create(nameof(CheckedTextColor), typeof(Color), typeof(Chip), Color.Default, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty UncheckedTextColorProperty =
            BindableProperty.Create(nameof(UncheckedTextColor), typeof(Color), typeof(Chip), Color.Default, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// Command and CommandParameter have no change callback because they do not affect how the
        /// chip looks.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Chip));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Chip));

        /// <summary>
        /// While busy the chip shows an activity indicator instead of its text and ignores taps.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Chip), false, propertyChanged: OnAppearanceChanged);

        /// <summary>
        /// Both views are created once in the constructor and are only updated afterwards, never
        /// replaced.
        /// </summary>
        private readonly Label label;
        private readonly ActivityIndicator busyIndicator;

        public Chip()
        {
            this.HasShadow = false;
            this.label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The indicator spins from the start; only its visibility changes with IsBusy.
            this.busyIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                HeightRequest = 12,
                WidthRequest = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The label and the indicator share the Grid's single cell, and UpdateAppearance shows
            // exactly one of them.
            this.Content = new Grid { Children = { this.label, this.busyIndicator } };

            var tap = new TapGestureRecognizer();
            // The Tapped event calls OnTapped directly, so the recognizer's own Command is not
            // used.
            tap.Tapped += (sender, e) => this.OnTapped();
            this.GestureRecognizers.Add(tap);

            // Needed because change callbacks do not run for default values; without this call the
            // initial appearance would never be applied.
            this.UpdateAppearance();
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)this.GetValue(IsCheckedProperty);
            set => this.SetValue(IsCheckedProperty, value);
        }

        public Color CheckedColor
        {
            get => (Color)this.GetValue(CheckedColorProperty);
            set => this.SetValue(CheckedColorProperty, value);
        }

        public Color UncheckedColor
        {
            get => (Color)this.GetValue(UncheckedColorProperty);
            set => this.SetValue(UncheckedColorProperty, value);
        }

        public Color CheckedTextColor
        {
            get => (Color)this.GetValue(CheckedTextColorProperty);
            set => this.SetValue(CheckedTextColorProperty, value);
        }

        public Color UncheckedTextColor
        {
            get => (Color)this.GetValue(UncheckedTextColorProperty);
            set => this.SetValue(UncheckedTextColorProperty, value);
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

        public bool IsBusy
        {
            get => (bool)this.GetValue(IsBusyProperty);
            set => this.SetValue(IsBusyProperty, value);
        }

        private static void OnAppearanceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Chip)bindable).UpdateAppearance();
        }

        private void OnTapped()
        {
            // A busy or disabled chip neither toggles nor runs its command.
            if (this.IsBusy || !this.IsEnabled)
            {
                return;
            }

            // Flipping first raises the appearance callback and pushes the value through the
            // TwoWay binding before the command runs; a tapped unchecked chip becomes checked, and
            // then the command executes.
            this.IsChecked = !this.IsChecked;
            // A CanExecute of false still leaves the toggle in place; the state is not rolled
            // back.
            if (this.Command?.CanExecute(this.CommandParameter) == true)
            {
                this.Command.Execute(this.CommandParameter);
            }
        }

        private void UpdateAppearance()
        {
            // A property change that arrives before the constructor has created label returns
            // here; the constructor's own call at its end then applies the full state.
            if (this.label == null)
            {
                return;
            }

            // Example: with IsChecked true, the background takes CheckedColor and the text takes
            // CheckedTextColor; false picks the Unchecked pair.
            this.BackgroundColor = this.IsChecked ? this.CheckedColor : this.UncheckedColor;
            this.label.Text = this.Text;
            this.label.TextColor = this.IsChecked ? this.CheckedTextColor : this.UncheckedTextColor;
            // Busy hides the text and shows the indicator, and not busy does the reverse.
            this.label.IsVisible = !this.IsBusy;
            this.busyIndicator.IsVisible = this.IsBusy;
            // The indicator takes the current text colour, so it matches the checked or unchecked
            // look.
            this.busyIndicator.Color = this.label.TextColor;
        }
    }
}
