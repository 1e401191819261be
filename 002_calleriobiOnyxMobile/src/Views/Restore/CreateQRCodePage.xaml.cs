/*
 * Code-behind for a compiled XAML page on TitlebarPage, adding no logic of its own.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateQRCodePage : TitlebarPage
    {
        public CreateQRCodePage()
        {
            // Builds the controls declared in the XAML; named elements are null before this call.
            InitializeComponent();
        }
    }
}
