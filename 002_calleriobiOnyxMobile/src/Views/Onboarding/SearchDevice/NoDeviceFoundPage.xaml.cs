/*
 * Code-behind for an ahead-of-time compiled XAML page on TitlebarPage; it adds no behavior beyond
 * loading its markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SearchDevice
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoDeviceFoundPage : TitlebarPage
    {
        public NoDeviceFoundPage()
        {
            // Builds the controls declared in the XAML; they do not exist before this call.
            InitializeComponent();
        }
    }
}
