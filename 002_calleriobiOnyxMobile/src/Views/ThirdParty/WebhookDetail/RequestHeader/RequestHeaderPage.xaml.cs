using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail.RequestHeader
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestHeaderPage : TitlebarPage
    {
        /// <summary>
        /// Adds a custom HTTP header to a webhook or edits one; the pair goes back to the webhook
        /// page.
        /// </summary>
        public RequestHeaderPage()
        {
            InitializeComponent();
        }
    }
}
