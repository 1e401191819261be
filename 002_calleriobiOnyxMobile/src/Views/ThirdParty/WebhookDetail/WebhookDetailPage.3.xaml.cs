using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail {
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebhookDetailPage : TitlebarPage {
        /// <summary>
        /// Code-behind only wires up the compiled XAML; the page's logic lives elsewhere.
        /// </summary>
        public WebhookDetailPage() {
            // Builds the XAML-declared view tree; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
