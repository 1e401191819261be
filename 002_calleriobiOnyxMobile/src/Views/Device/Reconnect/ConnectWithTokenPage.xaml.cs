/*
 * Code-behind for a Xamarin.Forms page whose layout is compiled from XAML; it only loads that
 * layout.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Reconnect
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectWithTokenPage
    {
        public ConnectWithTokenPage()
        {
            // Builds the controls declared in the XAML; they exist only after this call.
            InitializeComponent();
        }
    }
}
