/*
 * XAML-compiled page code-behind, excluded from coverage, whose constructor only loads its markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.AccessPoint
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceAccessPointPage
    {
        public DeviceAccessPointPage()
        {
            // Builds the XAML-declared controls; without it the page stays empty.
            InitializeComponent();
        }
    }
}
