/*
 * Xamarin.Forms code-behind for a TitlebarPage subclass whose layout comes from the paired XAML,
 * compiled ahead of time.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.LocalModeInitializeDevice
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalModeInitializeDeviceResultPage : TitlebarPage
    {
        public LocalModeInitializeDeviceResultPage()
        {
            // Builds the controls declared in the XAML; the page shows nothing without it.
            InitializeComponent();
        }
    }
}
