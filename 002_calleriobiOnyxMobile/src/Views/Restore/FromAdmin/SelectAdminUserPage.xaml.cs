/*
 * Code-behind for a XAML page that is compiled at build time and excluded from coverage
 * measurement.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class SelectAdminUserPage
    {
        public SelectAdminUserPage()
        {
            // Builds the layout defined in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
