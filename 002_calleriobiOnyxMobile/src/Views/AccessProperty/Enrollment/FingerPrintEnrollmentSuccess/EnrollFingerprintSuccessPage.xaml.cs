/*
 * Xamarin.Forms page with a title bar whose layout comes entirely from its XAML, compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using callerio.biOnyx.Mobile.Common.Pages;

using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentSuccess
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnrollFingerprintSuccessPage : TitlebarPage
    {
        public EnrollFingerprintSuccessPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
