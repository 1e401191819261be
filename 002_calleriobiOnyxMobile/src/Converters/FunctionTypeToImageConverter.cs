/*
 * Maps a FunctionTypeEnum to the image name shown for that function type, for one-way bindings.
 * Null or a value of another type gives an empty name.
 */
using callerio.biOnyx.Shared.Models.DTO.Function;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class FunctionTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FunctionTypeEnum functionType)
            {
                // None has its own image, and ThirdPartyFunction uses the HTTP connect icon. Any
                // unlisted enum value gives an empty string instead of throwing. Example:
                // GarageDoor gives functionType_garagedoor.
                return functionType switch
                {
                    FunctionTypeEnum.Door => "functionType_door",
                    FunctionTypeEnum.GarageDoor => "functionType_garagedoor",
                    FunctionTypeEnum.Gate => "functionType_gate",
                    FunctionTypeEnum.Alarm => "functionType_alarm",
                    FunctionTypeEnum.None => "functionType_none",
                    FunctionTypeEnum.ThirdPartyFunction => "ic_smarthome_connect_http",
                    _ => string.Empty,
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
