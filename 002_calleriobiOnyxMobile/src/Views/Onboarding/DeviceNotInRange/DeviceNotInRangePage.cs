/*
 * Defines a XAML-compiled page, built on TitlebarPage, whose layout is declared in its markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.DeviceNotInRange
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceNotInRangePage : TitlebarPage
    {
        public DeviceNotInRangePage()
        {            
            // Builds the compiled XAML layout, so named elements from the markup exist only after
            // this call.
            InitializeComponent();
        }
    }
}
