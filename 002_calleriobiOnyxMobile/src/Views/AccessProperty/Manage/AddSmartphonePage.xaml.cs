/*
 * Code-behind for a XAML page derived from TitlebarPage; its constructor only loads the
 * build-time-compiled XAML layout.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Views.AccessProperty.Manage;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSmartphonePage : TitlebarPage
    {
        public AddSmartphonePage()
        {
            // Creates the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
