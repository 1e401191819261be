/*
 * Code-behind for a page derived from TitlebarPage whose content is declared in XAML compiled at
 * build time; it adds no logic of its own.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Functions;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceFunctionsPage : TitlebarPage
    {
        public DeviceFunctionsPage()
        {
            // Builds the controls declared in the XAML; without this call the page would show none
            // of them.
            InitializeComponent();
        }
    }
}
