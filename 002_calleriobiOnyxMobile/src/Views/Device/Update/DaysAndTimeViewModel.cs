/*
 * Holds a set of weekdays and an integer time as bindable state; replacing either property raises
 * a change notification through Prism's SetProperty only when the new value differs.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    public class DaysAndTimeViewModel : BindableBase
    {
        private int selectedTime;
        public int SelectedTime
        {
            get => selectedTime;
            set => SetProperty(ref selectedTime, value);
        }

        private ObservableCollection<DayOfWeek> days;
        public ObservableCollection<DayOfWeek> Days
        {
            get => days;
            set => SetProperty(ref days, value);
        }

        public DaysAndTimeViewModel(DayOfWeek[] days, int time)
        {
            SelectedTime = time;
            // The array is copied into a new ObservableCollection, so later adds or removes on
            // Days notify bound views, and a null array makes this constructor throw.
            Days = new ObservableCollection<DayOfWeek>(days);
        }
    }
}
