/*
 * Code-behind for a XAML page derived from TitlebarPage; it only loads the compiled markup and
 * adds no logic.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentFailed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class EnrollFingerprintFailedPage : TitlebarPage
    {
        public EnrollFingerprintFailedPage()
        {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
