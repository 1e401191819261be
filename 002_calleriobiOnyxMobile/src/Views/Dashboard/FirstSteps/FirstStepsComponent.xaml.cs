/*
 * A Xamarin.Forms StackLayout that exposes a step list and a current step index as bindable
 * properties, so a page can bind them and the compiled XAML markup can present them.
 */
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Views.Dashboard.FirstSteps;
using System.Collections.Generic;
using ExcludeFromCodeCoverage = System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.FirstSteps
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstStepsComponent : StackLayout
    {
        /// <summary>
        /// Created without a default value or callbacks, so FirstSteps stays null until a binding
        /// or caller sets it.
        /// </summary>
        public static readonly BindableProperty FirstStepsProperty =
            BindableProperty.Create(nameof(FirstSteps), typeof(IEnumerable<StepViewModel>), typeof(FirstStepsComponent));

        public IEnumerable<StepViewModel> FirstSteps
        {
            get => (IEnumerable<StepViewModel>)GetValue(FirstStepsProperty);
            set => SetValue(FirstStepsProperty, value);
        }

        /// <summary>
        /// With no default given, the index starts at 0, and nothing checks it against the number
        /// of steps.
        /// </summary>
        public static readonly BindableProperty CurrentStepIndexProperty =
            BindableProperty.Create(nameof(CurrentStepIndex), typeof(int), typeof(FirstStepsComponent));

        public int CurrentStepIndex
        {
            get => (int)GetValue(CurrentStepIndexProperty);
            set => SetValue(CurrentStepIndexProperty, value);
        }

        public FirstStepsComponent()
        {
            // Builds the children declared in the XAML markup.
            InitializeComponent();
        }
    }
}
