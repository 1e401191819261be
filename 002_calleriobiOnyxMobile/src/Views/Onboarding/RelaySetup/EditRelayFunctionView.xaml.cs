/*
 * Stack layout built from compiled XAML whose code-behind snaps a slider to the nearest 0.5 on
 * each change.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class EditRelayFunctionView : StackLayout
    {
        private const double StepValue = 0.5;

        public EditRelayFunctionView()
        {
            InitializeComponent();
        }

        private void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Example: 2.3 / 0.5 = 4.6, rounds to 5, giving 2.5; midpoints round to even, so 2.25
            // gives 2.0.
            var value = Math.Round(e.NewValue / StepValue);
            (sender as Slider).Value = value * StepValue;
        }
    }
}
