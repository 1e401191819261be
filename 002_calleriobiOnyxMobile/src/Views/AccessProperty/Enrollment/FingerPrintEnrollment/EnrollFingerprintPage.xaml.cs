/*
 * Xamarin.Forms code-behind for a TitlebarPage whose XAML is compiled at build time; it adds no
 * logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollment
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnrollFingerprintPage : TitlebarPage
    {
        public EnrollFingerprintPage()
        {
            // Builds the controls from the page's XAML, so elements named there stay null until
            // this call returns.
            InitializeComponent();
        }
    }
}
