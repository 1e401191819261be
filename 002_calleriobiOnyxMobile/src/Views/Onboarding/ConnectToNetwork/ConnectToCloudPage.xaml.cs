/*
 * Code-behind for an onboarding page that builds its view from compiled XAML and stops the user
 * from leaving it with the back button.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectToCloudPage : TitlebarPage
    {
        public ConnectToCloudPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so Xamarin.Forms does not pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Do not go back;
            return true;
        }
    }
}
