/*
 * Code-behind for a compiled XAML page, excluded from coverage, whose constructor only loads its
 * markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.EditAdmin;

[XamlCompilation(XamlCompilationOptions.Compile)]
[ExcludeFromCodeCoverage]
public partial class EditAdminPage
{
    public EditAdminPage()
    {
        // Builds the page from its XAML; named elements exist only after this call.
        InitializeComponent();
    }
}
