/*
 * Code-behind for a XAML page based on TitlebarPage; its markup is compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotifyAdminPage : TitlebarPage
    {
        public NotifyAdminPage()
        {
            // Builds the controls declared in the XAML, so they exist before anything uses them.
            InitializeComponent();
        }
    }
}
