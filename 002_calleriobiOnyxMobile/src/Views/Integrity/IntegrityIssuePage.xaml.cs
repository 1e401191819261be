/*
 * Code-behind for a XAML page derived from TitlebarPage, compiled at build time and excluded from
 * code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Integrity;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class IntegrityIssuePage : TitlebarPage
{
    public IntegrityIssuePage()
    {
        // Builds the controls declared in the page's XAML; named elements are unset until this
        // runs.
        InitializeComponent();
    }
}
