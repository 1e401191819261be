// Stands in for SkiaSharp.Extended.Svg's SKSvg; the SVG is read and drawn by the served Svg.Skia.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    /// <summary>An SVG document loaded as a SkiaSharp picture.</summary>
    public class SKSvg
    {
        /// <summary>Gets the picture drawn from the last loaded document.</summary>
        public SKPicture Picture { get; private set; }

        /// <summary>Gets the area of the document that the picture covers.</summary>
        public SKRect ViewBox { get; private set; }

        /// <summary>Reads an SVG document and draws it into <see cref="Picture"/>.</summary>
        public SKPicture Load(Stream stream)
        {
            var svg = new global::Svg.Skia.SKSvg();
            this.Picture = svg.Load(stream);
            this.ViewBox = this.Picture?.CullRect ?? SKRect.Empty;
            return this.Picture;
        }
    }
}
