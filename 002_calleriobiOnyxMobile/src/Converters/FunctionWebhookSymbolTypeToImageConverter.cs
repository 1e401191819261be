/*
 * Maps a FunctionWebhookSymbol to an image name. Door, garage door, gate and alarm reuse the same
 * image names as FunctionTypeToImageConverter.
 */
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class FunctionWebhookSymbolTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FunctionWebhookSymbol symbolType)
            {
                // HTTP and any unlisted symbol both fall back to the HTTP connect icon. So any
                // symbol yields an image, and only non-symbol values give an empty name.
                return symbolType switch
                {
                    FunctionWebhookSymbol.GarageDoor => "functionType_garagedoor",
                    FunctionWebhookSymbol.Gate => "functionType_gate",
                    FunctionWebhookSymbol.Door => "functionType_door",
                    FunctionWebhookSymbol.Alarm => "functionType_alarm",
                    FunctionWebhookSymbol.HTTP => "ic_smarthome_connect_http",
                    _ => "ic_smarthome_connect_http",
                };
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hands the incoming value back as it is, without turning an image name into a symbol.
            return value;
        }
    }
}
