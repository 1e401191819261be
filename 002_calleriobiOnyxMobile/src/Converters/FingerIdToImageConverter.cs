/*
 * Maps a FingerIdentifier to the image name for that finger, with separate left hand and right
 * hand images. Null or a value of another type gives an empty name.
 */
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class FingerIdToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FingerIdentifier fingerIdentifier)
            {
                // None gives an empty name. InvalidOrUnknown and any other unlisted value reach
                // the default arm and throw ArgumentOutOfRangeException. Example: RightIndexfinger
                // gives ic_right_hand_forefinger.
                return fingerIdentifier switch
                {
                    FingerIdentifier.LeftLittlefinger => "ic_left_hand_smallfinger",
                    FingerIdentifier.LeftRingfinger => "ic_left_hand_ringfinger",
                    FingerIdentifier.LeftMiddlefinger => "ic_left_hand_middelfinger",
                    FingerIdentifier.LeftIndexfinger => "ic_left_hand_forefinger",
                    FingerIdentifier.LeftThumb => "ic_left_hand_thumb",
                    FingerIdentifier.None => string.Empty,
                    FingerIdentifier.RightThumb => "ic_right_hand_thumb",
                    FingerIdentifier.RightIndexfinger => "ic_right_hand_forefinger",
                    FingerIdentifier.RightMiddlefinger => "ic_right_hand_middelfinger",
                    FingerIdentifier.RightRingfinger => "ic_right_hand_ringfinger",
                    FingerIdentifier.RightLittlefinger => "ic_right_hand_smallfinger",
                    _ => throw new ArgumentOutOfRangeException(string.Format("The given FingerIdentifier {0} is not supported", fingerIdentifier)),
                };
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
