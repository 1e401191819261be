/*
 * Code-behind for a Xamarin.Forms page derived from BasePage; its XAML is compiled at build time
 * and loaded when it is constructed.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.WifiSettings
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsSuccessPage : BasePage
    {
        public WifiSettingsSuccessPage()
        {
            // Builds the controls declared in the page's XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
