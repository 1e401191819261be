/*
 * Turns a FingerIdentifier bound from a view model into the translated display name of that
 * finger, for one-way bindings. Each of the ten fingers maps to its own entry in Translations.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class FingerIdToFingerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The pattern match also filters out null and values of any other type, which go to
            // the else branch.
            if (value is FingerIdentifier fingerIdentifier)
            {
                // None yields an empty label; InvalidOrUnknown and any unlisted value throw instead
                // of returning a label, so bindings must never feed them here.
                return fingerIdentifier switch
                {
                    FingerIdentifier.RightThumb => Translations.RightThumb,
                    FingerIdentifier.RightIndexfinger => Translations.RightIndexFinger,
                    FingerIdentifier.RightMiddlefinger => Translations.RightMiddleFinger,
                    FingerIdentifier.RightRingfinger => Translations.RightRingFinger,
                    FingerIdentifier.RightLittlefinger => Translations.RightLittleFinger,
                    FingerIdentifier.LeftThumb => Translations.LeftThumb,
                    FingerIdentifier.LeftIndexfinger => Translations.LeftIndexFinger,
                    FingerIdentifier.LeftMiddlefinger => Translations.LeftMiddleFinger,
                    FingerIdentifier.LeftRingfinger => Translations.LeftRingFinger,
                    FingerIdentifier.LeftLittlefinger => Translations.LeftLittleFinger,
                    FingerIdentifier.None => string.Empty,
                    FingerIdentifier.InvalidOrUnknown => throw new ArgumentOutOfRangeException(string.Format("The given FingerIdentifier {0} is not supported", fingerIdentifier)),
                    _ => throw new ArgumentOutOfRangeException(string.Format("The given FingerIdentifier {0} is not supported", fingerIdentifier)),
                };
            }
            else
            {
                // Null or a value of another type gives an empty label without throwing, unlike
                // the unsupported enum values above.
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
