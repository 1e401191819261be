/*
 * Page code-behind whose XAML is compiled at build time; construction only builds the
 * markup-defined layout.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.EditUser
{
    /// <summary>
    /// Edit user detail page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class EditUserPage
    {
        public EditUserPage()
        {
            // Must run before any XAML-named element is used.
            InitializeComponent();
        }
    }
}
