/*
 * Builds a horizontal row of two buttons whose text and command come from this view's own bindable
 * properties. They are bound with the view as source, so a page can set them by binding. A button
 * runs its command on click, and a Xamarin.Forms button disables itself while the bound command's
 * CanExecute is false.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Views
{
    /// <summary>
    /// A page footer with two buttons side by side.
    /// </summary>
    public class TwoButtonsFooterView : ContentView
    {
        public static readonly BindableProperty FirstButtonTextProperty =
            BindableProperty.Create(nameof(FirstButtonText), typeof(string), typeof(TwoButtonsFooterView));

        public static readonly BindableProperty FirstButtonCommandProperty =
            BindableProperty.Create(nameof(FirstButtonCommand), typeof(ICommand), typeof(TwoButtonsFooterView));

        public static readonly BindableProperty SecondButtonTextProperty =
            BindableProperty.Create(nameof(SecondButtonText), typeof(string), typeof(TwoButtonsFooterView));

        public static readonly BindableProperty SecondButtonCommandProperty =
            BindableProperty.Create(nameof(SecondButtonCommand), typeof(ICommand), typeof(TwoButtonsFooterView));

        public TwoButtonsFooterView()
        {
            // Both buttons expand, so the row's spare width is shared between them and the pair
            // spans the footer.
            var first = new Button { HorizontalOptions = LayoutOptions.FillAndExpand };
            first.SetBinding(Button.TextProperty, new Binding(nameof(this.FirstButtonText), source: this));
            // With FirstButtonCommand null the button stays enabled and a click does nothing.
            first.SetBinding(Button.CommandProperty, new Binding(nameof(this.FirstButtonCommand), source: this));
            var second = new Button { HorizontalOptions = LayoutOptions.FillAndExpand };
            second.SetBinding(Button.TextProperty, new Binding(nameof(this.SecondButtonText), source: this));
            // Bound separately from the first button, so each button runs only its own command.
            second.SetBinding(Button.CommandProperty, new Binding(nameof(this.SecondButtonCommand), source: this));
            // The first button is on the left and the second on the right, in Children order.
            this.Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { first, second } };
        }

        public string FirstButtonText
        {
            get => (string)this.GetValue(FirstButtonTextProperty);
            set => this.SetValue(FirstButtonTextProperty, value);
        }

        public ICommand FirstButtonCommand
        {
            get => (ICommand)this.GetValue(FirstButtonCommandProperty);
            set => this.SetValue(FirstButtonCommandProperty, value);
        }

        public string SecondButtonText
        {
            get => (string)this.GetValue(SecondButtonTextProperty);
            set => this.SetValue(SecondButtonTextProperty, value);
        }

        public ICommand SecondButtonCommand
        {
            get => (ICommand)this.GetValue(SecondButtonCommandProperty);
            set => this.SetValue(SecondButtonCommandProperty, value);
        }
    }
}
