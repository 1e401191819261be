/*
 * Code-behind for a XAML page derived from TitlebarPage, whose constructor only loads the page's
 * compiled markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FutureCostsInfoscreenPage : TitlebarPage
    {
        public FutureCostsInfoscreenPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows none of
            // them.
            InitializeComponent();
        }
    }
}
