/*
 * A Xamarin.Forms base page that exposes a bindable Header view and header color, sends hardware
 * back presses to the header or view model, and on first appearance pads the templated header
 * content by the iOS safe-area insets unless the platform safe area is in use.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Common.Pages
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePage : ContentPage
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header),
            typeof(View),
            typeof(BasePage),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create(
                nameof(HeaderBackgroundColor),
                typeof(Color),
                typeof(BasePage),
                Color.Transparent,
                BindingMode.OneWay);

        /// <summary>
        /// Set after the first padding pass so later OnAppearing calls do not add the insets again;
        /// nothing resets it.
        /// </summary>
        private bool safeAreaSet;

        public BasePage()
        {
            InitializeComponent();
            safeAreaSet = false;
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public Color HeaderBackgroundColor
        {
            get => (Color)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SetSafeAreaInsetsForHeaderIfNecessary();
        }

        protected override bool OnBackButtonPressed()
        {
            // The header takes precedence; the view model is asked only when the header does not
            // implement IBackNavigationAware.
            if (Header is IBackNavigationAware header)
            {
                header.OnBackButtonPressed();
            }
            else if (BindingContext is IBackNavigationAware backNavigationAwareViewModel)
            {
                backNavigationAwareViewModel.OnBackButtonPressed();
            }

            // Returning true marks the press as handled, so the page is never popped by default,
            // even when neither handler exists.
            return true;
        }

        private void SetSafeAreaInsetsForHeaderIfNecessary()
        {
            // With UsingSafeArea on, the platform already insets the page, so padding here would
            // double the offset.
            if (Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UsingSafeArea(On<iOS>()) || safeAreaSet)
            {
                return;
            }

            Thickness safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());
            var content = (ContentView)GetTemplateChild("HeaderContent");

            if (content != null)
            {
                // The bottom inset is not added; padding (8,0,8,0) with insets (0,44,0,34) becomes
                // (8,44,8,0).
                content.Padding = new Thickness(
                    content.Padding.Left + safeArea.Left,
                    content.Padding.Top + safeArea.Top,
                    content.Padding.Right + safeArea.Right,
                    content.Padding.Bottom);
            }

            // Set even when no header content was found, so the lookup is not repeated.
            safeAreaSet = true;
        }
    }
}
