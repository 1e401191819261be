/*
 * A multi-binding converter that turns a system synchronization state into a
 * UiSynchronizationState through the ToUiSynchronizationState extension, optionally narrowed to
 * one device by its id. Values are recognized by type, not by position. The state and device id
 * that are found are kept in public properties across calls.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Extensions;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class SystemSynchronizationStateToUiSynchronizationStateConverter : IMultiValueConverter, IMarkupExtension
    {
        /// <summary>
        /// Both properties keep their last value between conversions, so a call whose values lack
        /// one of them reuses the earlier one.
        /// </summary>
        public SystemSynchronizationStateDTO SystemSynchronizationState { get; set; }

        public string DeviceId { get; set; }

        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (values is not null)
            {
                // The order of the array does not matter. When several values share a type, the
                // last one wins.
                foreach (var value in values)
                {
                    if (value is SystemSynchronizationStateDTO systemSynchronizationState)
                    {
                        SystemSynchronizationState = systemSynchronizationState;
                    }
                    if (value is string deviceId)
                    {
                        DeviceId = deviceId;
                    }
                }
                if (SystemSynchronizationState is not null)
                {
                    if (DeviceId is not null)
                    {
                        // With a device id, the first device entry whose id matches exactly is
                        // converted. Without an id, the whole system state is converted.
                        return SystemSynchronizationState.DeviceSynchronizationStates
                            .FirstOrDefault(d => d.DeviceId == DeviceId)
                            .ToUiSynchronizationState();
                    }
                    return SystemSynchronizationState.ToUiSynchronizationState();
                }
            }
            // DoNothing leaves the target property unchanged when values is null or no state has
            // been received yet.
            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
