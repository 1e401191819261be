/*
 * Code-behind for a compiled XAML page derived from TitlebarPage, excluded from code coverage,
 * adding no logic beyond loading markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeactivateBackupPage : TitlebarPage
{
    public DeactivateBackupPage()
    {
        // Builds the XAML-declared layout; named elements exist only after this call.
        this.InitializeComponent();
    }
}
