/*
 * Code-behind for a XAML page built on BasePage, whose markup is compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.TelemetryConsent
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelemetryConsentPage : BasePage
    {
        public TelemetryConsentPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
