/*
 * Code-behind for a XAML-defined page deriving from TitlebarPage, with its markup compiled at
 * build time.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.LocalModeStart
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalModeStartPage : TitlebarPage
    {
        public LocalModeStartPage()
        {
            // Builds the controls declared in the page's XAML; named elements are only usable
            // after this call.
            InitializeComponent();
        }
    }
}
