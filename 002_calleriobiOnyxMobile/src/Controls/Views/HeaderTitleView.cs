/*
 * Wraps a page's content under a title bar by means of a control template: the template builds a
 * back button and a title, and a ContentPresenter places whatever is assigned to Content beneath
 * them. The template's bindings use this view as their source, so the bar follows Title,
 * TitleColor, BackButtonSource, BackButtonText and HasBackButton. A tap on the back button and a
 * back press delivered through IBackNavigationAware both end in OnBackButtonPressed, which chooses
 * between the bound BackCommand and the view model.
 */
using System.Windows.Input;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Views
{
    /// <summary>
    /// The title bar of a page: a back button (icon, optional text) that runs BackCommand, the
    /// title, and below them the view set as Content. The hardware back key does what the back
    /// button does.
    /// </summary>
    public class HeaderTitleView : ContentView, IBackNavigationAware
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(HeaderTitleView));

        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(HeaderTitleView), Color.Default);

        public static readonly BindableProperty BackButtonSourceProperty =
            BindableProperty.Create(nameof(BackButtonSource), typeof(ImageSource), typeof(HeaderTitleView));

        public static readonly BindableProperty BackButtonTextProperty =
            BindableProperty.Create(nameof(BackButtonText), typeof(string), typeof(HeaderTitleView));

        /// <summary>
        /// BackCommand and BackCommandParameter work as a pair: OnBackButtonPressed passes the
        /// parameter to both CanExecute and Execute.
        /// </summary>
        public static readonly BindableProperty BackCommandProperty =
            BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(HeaderTitleView));

        public static readonly BindableProperty BackCommandParameterProperty =
            BindableProperty.Create(nameof(BackCommandParameter), typeof(object), typeof(HeaderTitleView));

        /// <summary>
        /// Defaults to true, so the back button is visible unless a page turns it off. Hiding it
        /// removes only the tap target in the bar; the method can still be called through
        /// IBackNavigationAware.
        /// </summary>
        public static readonly BindableProperty HasBackButtonProperty =
            BindableProperty.Create(nameof(HasBackButton), typeof(bool), typeof(HeaderTitleView), true);

        public HeaderTitleView()
        {
            // The factory builds the bar each time the template is applied, and the presenter at
            // the end of it shows Content. Assigning Content therefore fills the area under the
            // bar instead of replacing the bar.
            this.ControlTemplate = new ControlTemplate(() =>
            {
                var backIcon = new Image { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
                backIcon.SetBinding(Image.SourceProperty, new Binding(nameof(this.BackButtonSource), source: this));
                var backText = new Label { VerticalOptions = LayoutOptions.Center };
                backText.SetBinding(Label.TextProperty, new Binding(nameof(this.BackButtonText), source: this));
                // The icon and the text share one horizontal stack, so the back tap works on
                // either, and an empty BackButtonText leaves only the icon.
                var backButton = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { backIcon, backText } };
                backButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(this.HasBackButton), source: this));
                // The tap calls OnBackButtonPressed directly, so an on-screen tap and a hardware
                // back press follow the same rules.
                backButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.OnBackButtonPressed) });
                var title = new Label { VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };
                title.SetBinding(Label.TextProperty, new Binding(nameof(this.Title), source: this));
                title.SetBinding(Label.TextColorProperty, new Binding(nameof(this.TitleColor), source: this));
                var bar = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { backButton, title } };
                // Zero spacing puts the content directly under the bar with no gap between them.
                return new StackLayout { Spacing = 0, Children = { bar, new ContentPresenter() } };
            });
        }

        public string Title
        {
            get => (string)this.GetValue(TitleProperty);
            set => this.SetValue(TitleProperty, value);
        }

        public Color TitleColor
        {
            get => (Color)this.GetValue(TitleColorProperty);
            set => this.SetValue(TitleColorProperty, value);
        }

        public ImageSource BackButtonSource
        {
            get => (ImageSource)this.GetValue(BackButtonSourceProperty);
            set => this.SetValue(BackButtonSourceProperty, value);
        }

        public string BackButtonText
        {
            get => (string)this.GetValue(BackButtonTextProperty);
            set => this.SetValue(BackButtonTextProperty, value);
        }

        public ICommand BackCommand
        {
            get => (ICommand)this.GetValue(BackCommandProperty);
            set => this.SetValue(BackCommandProperty, value);
        }

        public object BackCommandParameter
        {
            get => this.GetValue(BackCommandParameterProperty);
            set => this.SetValue(BackCommandParameterProperty, value);
        }

        public bool HasBackButton
        {
            get => (bool)this.GetValue(HasBackButtonProperty);
            set => this.SetValue(HasBackButtonProperty, value);
        }

        /// <summary>
        /// Runs the back command when it can execute; where none is bound, the page's view model
        /// handles the back press, as for a page without this header.
        /// </summary>
        public void OnBackButtonPressed()
        {
            // Comparing with true makes a null command count as unable to execute, so this branch
            // runs only for a bound command that accepts the parameter.
            if (this.BackCommand?.CanExecute(this.BackCommandParameter) == true)
            {
                this.BackCommand.Execute(this.BackCommandParameter);
            }
            else if (this.BackCommand == null && this.BindingContext is IBackNavigationAware viewModel)
            {
                // This forwards to the BindingContext only when that context itself implements
                // IBackNavigationAware; any other context leaves the press unhandled.
                viewModel.OnBackButtonPressed();
            }
        }
    }
}
