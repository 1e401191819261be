/*
 * Code-behind for a XAML page derived from TitlebarPage, whose layout is compiled at build time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAccessPointPage : TitlebarPage
    {
        public EditAccessPointPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
