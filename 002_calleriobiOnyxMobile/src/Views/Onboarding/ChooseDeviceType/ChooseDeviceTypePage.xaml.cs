/*
 * Code-behind for a XAML page derived from TitlebarPage, with its XAML compiled at build time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ChooseDeviceType
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseDeviceTypePage : TitlebarPage
    {
        public ChooseDeviceTypePage()
        {
            // Builds the controls declared in the page's XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
