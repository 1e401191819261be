/*
 * Code-behind for a XAML page, compiled at build time and derived from a titlebar page, that only
 * loads its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.UserWelcome {
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissingPinCodeErrorPage : Common.Pages.TitlebarPage {
        public MissingPinCodeErrorPage() {
            // Builds the controls declared in the page's XAML; without this call the page would be
            // empty.
            InitializeComponent();
        }
    }
}
