/*
 * A stack layout whose XAML-built children share a bindable collection of day-chip view models,
 * exposed through DaysOfWeek.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.TimePeriod
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DaysOfWeekSelector : StackLayout
    {
        /// <summary>
        /// Defaults to null until a binding supplies a collection; OneWay sends source changes into
        /// the control, not back.
        /// </summary>
        public static readonly BindableProperty DaysOfWeekProperty =
            BindableProperty.Create(
                nameof(DaysOfWeek),
                typeof(IEnumerable<DayChipViewModel>),
                typeof(TimePeriodPicker),
                null,
                BindingMode.OneWay);

        public IEnumerable<DayChipViewModel> DaysOfWeek
        {
            get => (IEnumerable<DayChipViewModel>)GetValue(DaysOfWeekProperty);
            set => SetValue(DaysOfWeekProperty, value);
        }

        public DaysOfWeekSelector()
        {
            // Loads the child elements declared in the paired XAML.
            InitializeComponent();
        }
    }
}
