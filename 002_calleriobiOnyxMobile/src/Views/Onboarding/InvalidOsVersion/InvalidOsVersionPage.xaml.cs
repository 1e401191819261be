/*
 * Code-behind for a compiled-XAML page that inherits from BasePage and only loads its markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.InvalidOsVersion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvalidOsVersionPage : BasePage
    {
        public InvalidOsVersionPage()
        {
            // Builds the controls declared in the XAML; they exist only after this call.
            InitializeComponent();
        }
    }
}
