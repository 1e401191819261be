/*
 * Code-behind for a page whose compiled XAML supplies the layout; coverage tools skip it.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Update;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class UpdateResultPage
{
    public UpdateResultPage()
    {
        // Builds the XAML-defined controls; they stay null until this runs.
        InitializeComponent();
    }
}
