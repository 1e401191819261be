/*
 * Code-behind for a compiled XAML page built on DetailPage; it adds no logic beyond loading its
 * markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Details
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceDetailPage : DetailPage
    {
        public DeviceDetailPage()
        {
            // Generated from the XAML; it must run before any named element on the page is used.
            InitializeComponent();
        }
    }
}
