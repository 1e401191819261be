/*
 * Code-behind for a XAML page derived from TitlebarPage that does nothing beyond building its
 * compiled XAML layout.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestoreFromAdminStartPage : TitlebarPage
    {
        public RestoreFromAdminStartPage()
        {
            // Builds the controls declared in the page's XAML, so named elements are only usable
            // after this call.
            InitializeComponent();
        }
    }
}
