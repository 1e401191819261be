using System.Globalization;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Common.Transformations
{
    /// <summary>
    /// Tints an image with a fixed colour; with EnableSolidColor every visible pixel takes the
    /// colour, otherwise the colour is blended over the image.
    /// </summary>
    public class StaticColorTintTransformation : ITransformation
    {
        public Color Color { get; set; }

        public bool EnableSolidColor { get; set; }

        /// <summary>
        /// Gets the colour as #AARRGGBB.
        /// </summary>
        public string HexColor => string.Format(
            CultureInfo.InvariantCulture,
            "#{0:X2}{1:X2}{2:X2}{3:X2}",
            (int)(Color.A * 255),
            (int)(Color.R * 255),
            (int)(Color.G * 255),
            (int)(Color.B * 255));

        /// <summary>
        /// Differs for each colour and mode, so differently tinted copies are cached apart.
        /// </summary>
        public string Key => $"StaticColorTintTransformation,color={HexColor},solid={EnableSolidColor}";
    }
}
