/*
 * Xamarin.Forms onboarding page whose UI is built from its compiled XAML, and which ignores the
 * hardware back button.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectAndReplaceToCloudPage : TitlebarPage
    {
        public ConnectAndReplaceToCloudPage()
        {
            InitializeComponent();
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page stays on the navigation
            // stack.
            return true;
        }
    }
}
