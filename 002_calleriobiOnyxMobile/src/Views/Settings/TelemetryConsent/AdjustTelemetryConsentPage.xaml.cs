/*
 * Code-behind for a TitlebarPage subclass whose only shown behaviour is building its user
 * interface from the page's compiled XAML.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;

namespace callerio.biOnyx.Mobile.Views.Settings.TelemetryConsent
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdjustTelemetryConsentPage: TitlebarPage
	{
        public AdjustTelemetryConsentPage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
