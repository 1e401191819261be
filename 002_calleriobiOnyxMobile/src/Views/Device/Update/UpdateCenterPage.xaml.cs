/*
 * Code-behind for a XAML page derived from TitlebarPage, with its markup compiled at build time
 * and excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateCenterPage : TitlebarPage
    {
        public UpdateCenterPage()
        {
            // Builds the page's controls from the XAML, so named elements stay null until this
            // call.
            InitializeComponent();
        }
    }
}
