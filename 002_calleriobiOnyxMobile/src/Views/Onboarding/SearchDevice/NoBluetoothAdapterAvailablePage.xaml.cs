/*
 * Code-behind that builds a TitlebarPage from its XAML markup, which the XamlCompilation attribute
 * compiles at build time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.XamlExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SearchDevice;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NoBluetoothAdapterAvailablePage : TitlebarPage
{
    public NoBluetoothAdapterAvailablePage()
    {
        // Loads the XAML-defined content, so named elements exist only after this call.
        InitializeComponent();
    }
}
