/*
 * Code-behind for a TitlebarPage whose layout comes from XAML compiled at build time; the
 * constructor only builds that layout.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Restore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualBackupRestorePage : TitlebarPage
    {
        public ManualBackupRestorePage()
        {
            InitializeComponent();
        }
    }
}
