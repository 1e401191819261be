/*
 * Defines a Xamarin.Forms page derived from TitlebarPage whose layout is compiled from XAML at
 * build time.
 */
namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentFailedDuplicateFound {
    
    
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EnrollFingerprintFailedDuplicateFoundPage : global::callerio.biOnyx.Mobile.Common.Pages.TitlebarPage {
        
        public EnrollFingerprintFailedDuplicateFoundPage() {
            // Builds the page's XAML-declared content; without this call the page would render
            // empty.
            this.InitializeComponent();
        }
    }
}
