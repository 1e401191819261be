/*
 * Code-behind for a Xamarin.Forms page whose layout and base type come from its XAML, compiled at
 * build time.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.EnrollmentHint
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnrollmentHintPage
    {
        public EnrollmentHintPage()
        {
            // Builds the page from that XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
