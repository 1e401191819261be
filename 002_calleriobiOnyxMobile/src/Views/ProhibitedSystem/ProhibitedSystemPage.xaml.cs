/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled, and which is excluded from code
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ProhibitedSystem;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProhibitedSystemPage
{
    public ProhibitedSystemPage()
    {
        // Builds the page's elements from its compiled XAML, so named elements stay null until
        // this runs.
        InitializeComponent();
    }
}
