/*
 * Code-behind for a XAML-compiled page derived from TitlebarPage, adding no logic beyond loading
 * its markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyIntegrations
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntegrationWebhooksPage: TitlebarPage
    {
        public IntegrationWebhooksPage()
        {
            // Builds the visual tree defined in the XAML; without this call the page shows none of
            // its markup.
            this.InitializeComponent();
        }
    }
}
