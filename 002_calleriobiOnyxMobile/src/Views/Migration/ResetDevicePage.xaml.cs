/*
 * Code-behind for a Xamarin.Forms page with build-time compiled XAML; it only loads that markup.
 */
#pragma warning disable IDE0060
using callerio.biOnyx.Mobile.Views.Migration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Migration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetDevicePage
    {
        public ResetDevicePage()
        {
            // Creates the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
#pragma warning restore IDE0060
