// Stands in for SkiaSharp.Views.Forms' conversions between Forms and SkiaSharp types.
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class Extensions
    {
        /// <summary>Converts a Forms colour (0..1 channels) to a SkiaSharp colour (bytes).</summary>
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(
                (byte)(color.R * 255),
                (byte)(color.G * 255),
                (byte)(color.B * 255),
                (byte)(color.A * 255));
        }
    }
}
