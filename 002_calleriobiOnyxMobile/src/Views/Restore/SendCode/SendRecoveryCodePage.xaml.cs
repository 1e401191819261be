/*
 * XAML-compiled page on the titlebar page base whose only logic is loading its markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore.SendCode
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendRecoveryCodePage : TitlebarPage
    {
        public SendRecoveryCodePage()
        {
            // Builds the controls declared in the paired XAML, which do not exist before this
            // call.
            InitializeComponent();
        }
    }
}
