/*
 * Code-behind for a XAML page that is compiled at build time, is excluded from coverage, and adds
 * no logic.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.AppIntro {
    [ExcludeFromCodeCoverage]
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class UpgradeToComfortModePage : TitlebarPage {
        public UpgradeToComfortModePage()  {
            // Builds the page from its XAML, so named elements exist only after this call.
            InitializeComponent ();
        }
    }
}
