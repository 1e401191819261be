using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseFinger
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseFingerPage : WizardStepPage
    {
        public ChooseFingerPage()
        {
            // Builds the compiled XAML, whose bindings expect a ChooseFingerPageViewModel as
            // BindingContext.
            InitializeComponent();
        }
    }
}
