/*
 * Welcome page built from compiled XAML whose back-button override leaves the press to
 * Xamarin.Forms' default handling.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserWelcomePage : BasePage
    {
        public UserWelcomePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning false marks the press as unhandled, so Xamarin.Forms applies its default back
        /// behaviour rather than consuming it.
        /// </summary>
        protected override bool OnBackButtonPressed() =>
            false;
    }
}
