/*
 * Code-behind that loads the compiled XAML layout and keeps the hardware back button from leaving
 * this page.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeWifiPage : TitlebarPage
    {
        public ChangeWifiPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the page is not popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
