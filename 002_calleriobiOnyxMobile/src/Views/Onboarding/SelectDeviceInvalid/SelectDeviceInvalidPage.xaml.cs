/*
 * Code-behind for a page whose XAML is compiled at build time; its constructor only loads that
 * markup.
 */
using Xamarin.Forms.Xaml;
 
namespace callerio.biOnyx.Mobile.Views.Onboarding.SelectDeviceInvalid
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDeviceInvalidPage
    {
        public SelectDeviceInvalidPage()
        {
            InitializeComponent();
        }
    }
}
