/*
 * Maps a UiSynchronizationState, the kind of value
 * SystemSynchronizationStateToUiSynchronizationStateConverter produces, to one of three values
 * that XAML supplies through the NotVisible, NotSynchronized and SynchronizationInProgress
 * properties.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class UiSynchronizationStateToConstantConverter : IMarkupExtension, IValueConverter
    {
        public object NotVisible { get; set; }

        public object NotSynchronized { get; set; }

        public object SynchronizationInProgress { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is UiSynchronizationState state)
            {
                // Any unlisted state falls back to the NotVisible value.
                return state switch
                {
                    UiSynchronizationState.NotVisible => NotVisible,
                    UiSynchronizationState.NotSynchronized => NotSynchronized,
                    UiSynchronizationState.SynchronizationInProgress => SynchronizationInProgress,
                    _ => NotVisible,
                };
            }

            // Null or a value of another type leaves the target unchanged through
            // Binding.DoNothing instead of throwing.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
