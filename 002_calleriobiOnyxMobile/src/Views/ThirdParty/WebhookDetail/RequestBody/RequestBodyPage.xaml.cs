using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail.RequestBody
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestBodyPage : TitlebarPage
    {
        /// <summary>
        /// Edits the content type and content of a webhook's request body; saving hands the body
        /// back to the webhook page.
        /// </summary>
        public RequestBodyPage()
        {
            InitializeComponent();
        }
    }
}
