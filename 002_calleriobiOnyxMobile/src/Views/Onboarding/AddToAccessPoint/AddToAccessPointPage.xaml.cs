/*
 * Code-behind for a page derived from TitlebarPage whose XAML is compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.AddToAccessPoint
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddToAccessPointPage : TitlebarPage
    {
        public AddToAccessPointPage()
        {
            // Loads the compiled XAML layout; any named elements are unset until this call
            // returns.
            InitializeComponent();
        }
    }
}
