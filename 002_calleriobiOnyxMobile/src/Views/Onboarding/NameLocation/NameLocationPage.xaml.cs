/*
 * Page for entering a name and location, built from compiled XAML; the constructor loads that
 * layout and then keeps iOS content inside the device's safe area.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.NameLocation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class NameLocationPage : TitlebarPage
    {
        public NameLocationPage()
        {
            InitializeComponent();

            AlterUiBehavior();
        }

        private void AlterUiBehavior()
        {
            // Pads the page so content stays clear of the notch, status bar and home indicator;
            // the setting applies only on iOS.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}
