/*
 * Code-behind for a Xamarin.Forms TitlebarPage whose content comes entirely from its
 * build-compiled XAML.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Replace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReplaceDeviceStartPage : TitlebarPage
    {
        public ReplaceDeviceStartPage()
        {
            // Builds the XAML-declared controls, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
