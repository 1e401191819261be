/*
 * Code-behind for a page whose XAML is compiled at build time; the constructor only loads that
 * markup.
 */
namespace callerio.biOnyx.Mobile.Views.Onboarding
{
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms.Xaml;

    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectedDevicePage
    {
        public ConnectedDevicePage()
        {
            // Must run before any use of elements declared in the XAML.
            this.InitializeComponent();
        }
    }
}
