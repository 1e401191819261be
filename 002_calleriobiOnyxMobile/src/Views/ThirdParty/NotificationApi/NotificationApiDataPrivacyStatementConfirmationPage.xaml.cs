/*
 * Page code-behind whose XAML is compiled at build time and loaded by the constructor.
 */
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationApiDataPrivacyStatementConfirmationPage
    {
        public NotificationApiDataPrivacyStatementConfirmationPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
