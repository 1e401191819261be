using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPropertyType
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseAccessPropertyTypePage : WizardStepPage
    {
        public ChooseAccessPropertyTypePage()
        {
            // Builds the compiled XAML, whose bindings expect a ChooseAccessPropertyTypePageViewModel
            // as BindingContext.
            InitializeComponent();
        }
    }
}
