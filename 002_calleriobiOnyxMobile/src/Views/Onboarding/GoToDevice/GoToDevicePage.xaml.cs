/*
 * Code-behind for a page whose XAML is compiled at build time and that derives from TitlebarPage.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.Onboarding.GoToDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class GoToDevicePage : TitlebarPage
    {
        public GoToDevicePage()
        {
            // Builds the XAML-declared controls, which are unavailable before this call.
            InitializeComponent();
        }
    }
}
