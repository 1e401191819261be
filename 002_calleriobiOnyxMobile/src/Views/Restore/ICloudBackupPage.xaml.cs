/*
 * Code-behind for a XAML page compiled at build time and excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ICloudBackupPage
    {
        public ICloudBackupPage()
        {
            // Builds the view defined in XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
