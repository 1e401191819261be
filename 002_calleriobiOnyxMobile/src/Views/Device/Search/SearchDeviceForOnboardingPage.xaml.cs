/*
 * Code-behind for a XAML page derived from TitlebarPage whose constructor only loads the
 * markup-defined layout.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Search
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDeviceForOnboardingPage : TitlebarPage
    {
        public SearchDeviceForOnboardingPage()
        {
            // This builds the elements declared in the XAML, so named elements are null until this
            // call has run.
            InitializeComponent();
        }
    }
}
