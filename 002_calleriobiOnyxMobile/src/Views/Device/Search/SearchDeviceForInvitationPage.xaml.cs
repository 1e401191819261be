/*
 * Code-behind for a XAML page derived from TitlebarPage; its markup is compiled at build time and
 * its only logic loads that markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Constants;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Search
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class SearchDeviceForInvitationPage : TitlebarPage
    {
        public SearchDeviceForInvitationPage()
        {
            // Builds the controls declared in the XAML, so named elements stay null until this
            // call.
            InitializeComponent();
        }
    }
}
