using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebhookDetailPage : TitlebarPage
    {
        /// <summary>
        /// Layout, the header card template and its command bindings are declared in the XAML half
        /// of this partial class.
        /// </summary>
        public WebhookDetailPage()
        {
            // Needed before use: resolves the x:Reference to WebhookDetailPageRoot that the card
            // commands bind through.
            InitializeComponent();
        }
    }
}
