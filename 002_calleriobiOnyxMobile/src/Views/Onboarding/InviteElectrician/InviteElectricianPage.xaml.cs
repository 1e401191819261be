/*
 * Code-behind for a XAML page derived from TitlebarPage, with XAML compiled at build time and
 * excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.InviteElectrician;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InviteElectricianPage : TitlebarPage
{
    public InviteElectricianPage()
    {
        // Loads the page's compiled XAML; its named elements stay null until this runs.
        InitializeComponent();
    }
}
