/*
 * Code-behind for a compiled-XAML Xamarin.Forms page built on TitlebarPage, adding no behaviour
 * beyond loading its markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ComfortModeRequired
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComfortModeRequiredPage : TitlebarPage
    {
        public ComfortModeRequiredPage()
        {
            // Loads the XAML markup; named elements stay null until this returns.
            InitializeComponent();
        }
    }
}
