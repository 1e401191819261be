/*
 * Code-behind for a Xamarin.Forms control whose layout is compiled from XAML; it is excluded from
 * code coverage.
 */
using callerio.biOnyx.Shared.Models.DTO.User;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Permissions
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermissionConfigurationCollectionView
    {
        public PermissionConfigurationCollectionView()
        {
            // Builds the elements declared in the XAML, so named elements are usable only after
            // this call.
            InitializeComponent();
        }
    }
}
