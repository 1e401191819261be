/*
 * Code-behind for a StackLayout defined in XAML, whose constructor loads that markup through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.XamlExtensions;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    public partial class ConnectToNetworkContent : StackLayout
    {
        public ConnectToNetworkContent()
        {
            InitializeComponent();
        }
    }
}
