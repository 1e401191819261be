/*
 * Card control exposing a bindable time of day and a caption string, with the time bound two-way
 * by default. Time values are accepted only from zero up to, but not including, 24 hours, and
 * tapping the card passes focus to the time picker.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class TimePickerCard
    {
        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        /// <summary>
        /// The default, new TimeSpan(), is zero (midnight), which passes the validator below.
        /// </summary>
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(TimePickerCard), new TimeSpan(),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null, validateValue: (bindable, value) =>
                {
                    TimeSpan timeSpan = (TimeSpan)value;
                    // TotalHours counts whole days too, so 1.02:00 gives 26 and is rejected, as is
                    // any negative span, while 23:59 gives about 23.98 and passes.
                    double hours = timeSpan.TotalHours;
                    return hours >= 0 && hours < 24;
                });

        public string TopLeftText
        {
            get => (string)GetValue(TopLeftTextProperty);
            set => SetValue(TopLeftTextProperty, value);
        }

        public static readonly BindableProperty TopLeftTextProperty =
            BindableProperty.Create(nameof(TopLeftText), typeof(string), typeof(TimePickerCard));

        public TimePickerCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tapping anywhere on the card focuses the time picker.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            timePicker.Focus();
        }
    }
}
