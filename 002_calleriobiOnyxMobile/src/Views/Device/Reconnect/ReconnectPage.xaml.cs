/*
 * Code-behind for a compiled XAML page, built on TitlebarPage, whose constructor only loads the
 * page's markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Reconnect
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReconnectPage : TitlebarPage
    {
        public ReconnectPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
