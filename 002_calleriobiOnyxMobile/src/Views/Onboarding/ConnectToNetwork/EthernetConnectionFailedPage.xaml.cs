/*
 * Builds a page whose content comes entirely from its compiled XAML markup, with no logic of its
 * own beyond the title-bar base page.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EthernetConnectionFailedPage : TitlebarPage
    {
        public EthernetConnectionFailedPage()
        {
            // Loads the XAML-defined content; named controls from the markup stay null until this
            // call has run.
            InitializeComponent();
        }
    }
}
