/*
 * Bindable control that holds a selected time, a list of day chip view models, and a command with
 * its parameter for the XAML it loads. SelectedTime and DaysOfWeek bind two-way by default, so
 * values set on the control are written back to the bound source. Command and CommandParameter
 * bind one-way, from the source to the control.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.TimePeriod
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimePeriodPicker : StackLayout
    {
        public static readonly BindableProperty SelectedTimeProperty = BindableProperty.Create(
            nameof(SelectedTime),
            typeof(TimeSpan),
            typeof(TimePeriodPicker),
            null,
            BindingMode.TwoWay);

        public TimeSpan SelectedTime
        {
            get => (TimeSpan) GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }

        /// <summary>
        /// The default is null, so DaysOfWeek reads null until a list is bound or assigned.
        /// </summary>
        public static readonly BindableProperty DaysOfWeekProperty = BindableProperty.Create(
            nameof(DaysOfWeek),
            typeof(System.Collections.Generic.IList<DayChipViewModel>),
            typeof(TimePeriodPicker),
            default(System.Collections.Generic.IList<DayChipViewModel>),
            BindingMode.TwoWay);

        public System.Collections.Generic.IList<DayChipViewModel> DaysOfWeek
        {
            get => (System.Collections.Generic.IList<DayChipViewModel>) GetValue(DaysOfWeekProperty);
            set => SetValue(DaysOfWeekProperty, value);
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(TimePeriodPicker),
            default(ICommand),
            BindingMode.OneWay);

        /// <summary>
        /// The parameter is typed as object, so any value or null can be passed along with Command.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter),
            typeof(object),
            typeof(TimePeriodPicker),
            null,
            BindingMode.OneWay);

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Builds the child views declared in the compiled XAML; the bindable properties keep their
        /// defaults until bindings or assignments set them.
        /// </summary>
        public TimePeriodPicker()
        {
            InitializeComponent();
        }
    }
}
