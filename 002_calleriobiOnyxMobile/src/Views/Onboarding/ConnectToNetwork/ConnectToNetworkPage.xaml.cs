/*
 * Code-behind for an onboarding page, built from compiled XAML, that likewise keeps the user from
 * backing out of it.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectToNetworkPage : TitlebarPage
    {
        public ConnectToNetworkPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press was handled, so no back navigation
        /// happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Do not go back;
            return true;
        }
    }
}
