/*
 * Picks the image name for a device type during onboarding, with two image sets chosen by the
 * converter parameter. When the parameter's text is exactly OnboardingModePage, compared ordinally
 * and therefore case-sensitively, the onboarding mode image is used. Any other parameter, or none,
 * gives the device's general image.
 */
using callerio.biOnyx.Shared.Device;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class OnboardingDeviceTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is OnboardingDeviceType onboardingDeviceType)
            {
                // None gives an empty name, and any unlisted device type throws
                // ArgumentOutOfRangeException. Example: Fs10 with parameter OnboardingModePage
                // gives activate_device_fs, and without it gives xLineFingerprint. Some images are
                // shared: activate_device_fs also serves sLineEntryHospital, xline_connect serves
                // both xLineWithButtons and xLineHospital, and sLineEntry gives sLineFs either
                // way. The parameter is matched through ToString, so any object whose text equals
                // OnboardingModePage selects the onboarding set.
                return onboardingDeviceType switch
                {
                    OnboardingDeviceType.None => string.Empty,
                    OnboardingDeviceType.Fs10 => parameter != null && parameter.ToString().Equals("OnboardingModePage", StringComparison.Ordinal)
                        ? "activate_device_fs" : "xLineFingerprint",
                    OnboardingDeviceType.xLineWithButtons => parameter != null && parameter.ToString().Equals("OnboardingModePage", StringComparison.Ordinal)
                        ? "xline_connect" : "xLineController",
                    OnboardingDeviceType.xLineWithButtonsDisplay => parameter != null && parameter.ToString().Equals("OnboardingModePage", StringComparison.Ordinal)
                        ? "icons_ic_disconnect_arte" : "dLineCombi",
                    OnboardingDeviceType.DLineWithButtons => parameter != null && parameter.ToString().Equals("OnboardingModePage", StringComparison.Ordinal)
                        ? "icons_ic_disconnect_gateway" : "dLineController",
                    OnboardingDeviceType.sLineEntryHospital => parameter != null && parameter.ToString().Equals("OnboardingModePage", StringComparison.Ordinal)
                        ? "activate_device_fs" : "sLineCombi",
                    OnboardingDeviceType.sLineEntry => parameter != null && parameter.ToString().Equals("OnboardingModePage", StringComparison.Ordinal)
                        ? "sLineFs" : "sLineFs",
                    OnboardingDeviceType.xLineHospital => parameter != null && parameter.ToString().Equals("OnboardingModePage", StringComparison.Ordinal)
                        ? "xline_connect" : "xLineCombi",
                    _ => throw new ArgumentOutOfRangeException(string.Format("The given DeviceType {0} is not supported", onboardingDeviceType)),
                };
            }
            else
            {
                // Null and values of other types give an empty name without throwing.
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
