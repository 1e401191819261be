/*
 * Code-behind for a security settings page whose controls come from compiled XAML on top of
 * TitlebarPage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.Security
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class SecuritySettingPage : TitlebarPage
    {
        public SecuritySettingPage()
        {
            // Builds the XAML-declared controls; omitting it leaves the page without its content.
            InitializeComponent();
        }
    }
}
