/*
 * Draws a fingerprint picture from SVG text read once from an embedded resource and colors four
 * placeholder tokens in it according to the bound SatellitePattern. The constructor loads the raw
 * text into svgFile. Assigning SelectedPattern invalidates the surface, and OnPaintSurface then
 * calls GetSvgString to produce a colored copy. The copy is parsed with SKSvg, scaled to fit the
 * view while keeping its aspect ratio, and drawn. If the resource is not found, svgFile stays
 * empty and nothing is substituted.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;

namespace callerio.biOnyx.Mobile.Controls.Enrollment
{
    [ExcludeFromCodeCoverage]
    public class FingerprintEnrollmentExtended : SKCanvasView
    {
        /// <summary>
        /// Uncolored SVG template containing the placeholder tokens; it is written only in the
        /// constructor and stays intact because every Replace returns a new string.
        /// </summary>
        private readonly string svgFile;

        /// <summary>
        /// Two-way bindable pattern whose default is null, although the constructor assigns a fresh
        /// SatellitePattern; any new value triggers a repaint through OnPatternChanged.
        /// </summary>
        public static readonly BindableProperty SelectedPatternProperty =
           BindableProperty.Create(
               nameof(SelectedPattern),
               typeof(SatellitePattern),
               typeof(FingerprintEnrollmentExtended),
               null,
               BindingMode.TwoWay,
               validateValue: null,
               defaultValueCreator: null,
               propertyChanged: OnPatternChanged);

        private static void OnPatternChanged(BindableObject bindable, object oldValue, object newValue)
        {
            FingerprintEnrollmentExtended instance = (FingerprintEnrollmentExtended)bindable;
            // Only assigning a different pattern object reaches here; changing the sides of the
            // same pattern object does not redraw the control.
            instance.InvalidateSurface();
        }

        public SatellitePattern SelectedPattern
        {
            get => (SatellitePattern)GetValue(SelectedPatternProperty);
            set => SetValue(SelectedPatternProperty, value);
        }

        private readonly string greyColor = "#848484";
        private readonly string greenColor = "#21D36C";
        private readonly string yellowColor = "#FFDE80";
        /// <summary>
        /// Placeholder tokens searched for in the SVG text; Replace is ordinal and case-sensitive
        /// and swaps every occurrence of a token for the chosen hex color.
        /// </summary>
        private readonly string topColor = "topColor";
        private readonly string rightColor = "rightColor";
        private readonly string bottomColor = "bottomColor";
        private readonly string leftColor = "leftColor";

        public FingerprintEnrollmentExtended()
        {
            //create default received pattern
            SelectedPattern = new SatellitePattern();
            // Fallback kept when the resource stream is null, so painting then works on an empty
            // SVG string.
            svgFile = string.Empty;
            //read svg from resources
            var assembly = typeof(App).GetTypeInfo().Assembly;

            // The manifest name must match the embedded file exactly, otherwise the stream is null
            // and the template stays empty.
            using (var stream = assembly.GetManifestResourceStream("callerio.biOnyx.Mobile.fingerprint_ext.txt"))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        svgFile = reader.ReadToEnd();
                    }
                }
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            //get correct svg
            string svgPicture = GetSvgString(SelectedPattern);
            //load svg
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(svgPicture));
            SKSvg svg = new SKSvg();
            svg.Load(stream);

            //get scale factor
            float factorX = info.Width / svg.ViewBox.Width;
            // The colors are baked into the text, so the whole SVG is parsed again on every paint;
            // the smaller factor wins so the picture fits both ways, e.g. a 600x400 surface and a
            // 300x300 view box give 2 and about 1.33, so 1.33 is used.
            float factorY = info.Height / svg.ViewBox.Height;

            //set scale
            float factor = factorX > factorY ? factorY : factorX;

            // Scaling pivots on the view box's top-left corner so its origin stays in place on the
            // canvas.
            canvas.Scale(factor, factor, svg.ViewBox.Left, svg.ViewBox.Top);

            //draw svg
            using (SKPaint paint = new SKPaint())
            {
                // Clear fills the whole surface with the control's background regardless of the
                // scale just applied, so earlier frames are wiped before drawing.
                canvas.Clear(BackgroundColor.ToSKColor());
                canvas.DrawPicture(svg.Picture, paint);
            }
        }

        private string GetSvgString(SatellitePattern sp)
        {
            // Each call starts from the untouched template, so colors from a previous pattern
            // never remain.
            string updatedSvg = string.Copy(svgFile);

            // A null pattern skips the per-side switches and paints all four sides grey.
            if (sp != null)
            {
                //set colors
                switch (sp.Top)
                {
                    // Every side follows the same mapping; any enum value not listed falls to the
                    // default branch and is painted grey.
                    case SatelliteColor.Grey:
                        updatedSvg = updatedSvg.Replace(topColor, greyColor);
                        break;
                    case SatelliteColor.Yellow:
                        updatedSvg = updatedSvg.Replace(topColor, yellowColor);
                        break;
                    case SatelliteColor.Green:
                        updatedSvg = updatedSvg.Replace(topColor, greenColor);
                        break;
                    default: //grey is default 
                        updatedSvg = updatedSvg.Replace(topColor, greyColor);
                        break;
                }

                // Right side uses the same mapping as the top.
                switch (sp.Right)
                {
                    case SatelliteColor.Grey:
                        updatedSvg = updatedSvg.Replace(rightColor, greyColor);
                        break;
                    case SatelliteColor.Yellow:
                        updatedSvg = updatedSvg.Replace(rightColor, yellowColor);
                        break;
                    case SatelliteColor.Green:
                        updatedSvg = updatedSvg.Replace(rightColor, greenColor);
                        break;
                    default: //grey is default 
                        updatedSvg = updatedSvg.Replace(rightColor, greyColor);
                        break;
                }

                // Bottom side uses the same mapping as the top.
                switch (sp.Bottom)
                {
                    case SatelliteColor.Grey:
                        updatedSvg = updatedSvg.Replace(bottomColor, greyColor);
                        break;
                    case SatelliteColor.Yellow:
                        updatedSvg = updatedSvg.Replace(bottomColor, yellowColor);
                        break;
                    case SatelliteColor.Green:
                        updatedSvg = updatedSvg.Replace(bottomColor, greenColor);
                        break;
                    default: //grey is default 
                        updatedSvg = updatedSvg.Replace(bottomColor, greyColor);
                        break;
                }

                // Left side uses the same mapping as the top.
                switch (sp.Left)
                {
                    case SatelliteColor.Grey:
                        updatedSvg = updatedSvg.Replace(leftColor, greyColor);
                        break;
                    case SatelliteColor.Yellow:
                        updatedSvg = updatedSvg.Replace(leftColor, yellowColor);
                        break;
                    case SatelliteColor.Green:
                        updatedSvg = updatedSvg.Replace(leftColor, greenColor);
                        break;
                    default: //grey is default 
                        updatedSvg = updatedSvg.Replace(leftColor, greyColor);
                        break;
                }
            }
            //default parameters, all four sides grey
            else
            {
                updatedSvg = updatedSvg.Replace(topColor, greyColor);
                updatedSvg = updatedSvg.Replace(rightColor, greyColor);
                updatedSvg = updatedSvg.Replace(bottomColor, greyColor);
                updatedSvg = updatedSvg.Replace(leftColor, greyColor);
            }

            return updatedSvg;
        }
    }
}
