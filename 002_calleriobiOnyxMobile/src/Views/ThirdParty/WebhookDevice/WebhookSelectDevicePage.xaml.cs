/*
 * Code-behind for a XAML-compiled page that derives from TitlebarPage and only loads its markup
 * when constructed.
 */
using System.CodeDom.Compiler;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDevice
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebhookSelectDevicePage : TitlebarPage
    {
        public WebhookSelectDevicePage()
        {
            // Builds the controls declared in the page's XAML, so they exist before anything else
            // uses the page.
            InitializeComponent();
        }
    }
}
