/*
 * Compares a bound firmware or API version number with a threshold passed as the converter
 * parameter. It returns true when the bound value is at least the threshold, and either side that
 * fails CheckType stays at -1 before the comparison.
 */
using callerio.biOnyx.Shared.Constants;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class FirmwareVersionToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int firmWareVersion = -1;
            int compareWithParameter = -1;

            if (CheckType(value))
            {
                firmWareVersion = (int)value;
            }
            if (CheckType(parameter))
            {
                compareWithParameter = (int)parameter;
            }

            // Example: value 5 with parameter 3 gives true. A missing value with parameter 3 gives
            // -1 >= 3, which is false. Both missing gives -1 >= -1, which is true.
            return firmWareVersion >= compareWithParameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts boxed ints and the three firmware version enum types, and rejects null.
        /// </summary>
        private bool CheckType(object objectToCheck)
        {
            return objectToCheck != null && (objectToCheck is int or FirmwareAppApiVersion or FirmwareCloudApiVersion or FirmwareFwApiVersion);
        }
    }
}
