/*
 * Code-behind for a Xamarin.Forms XAML page that derives from TitlebarPage and is excluded from
 * code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Edit
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDevicePage : TitlebarPage
    {
        public EditDevicePage()
        {
            // Builds the controls declared in the page's XAML, which is compiled at build time.
            InitializeComponent();
        }
    }
}
