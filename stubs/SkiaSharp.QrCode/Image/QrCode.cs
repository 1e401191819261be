// Stands in for SkiaSharp.QrCode's QrCode image: the code's modules come from the served ZXing.Net
// encoder and are drawn with SkiaSharp.
using System.Collections.Generic;
using System.IO;
using ZXing;
using ZXing.QrCode.Internal;

namespace SkiaSharp.QrCode.Image
{
    /// <summary>A QR code holding a text, drawn as an image of a given size and format.</summary>
    public class QrCode
    {
        private const int QuietZoneModules = 4;

        private readonly string content;
        private readonly Vector2Slim size;
        private readonly SKEncodedImageFormat format;

        public QrCode(string content, Vector2Slim size, SKEncodedImageFormat format)
        {
            this.content = content;
            this.size = size;
            this.format = format;
        }

        /// <summary>
        /// Writes the image of the code (black modules on white, with a quiet zone, scaled to the
        /// size) to <paramref name="outputImage"/>, rewinding the stream afterwards when asked.
        /// </summary>
        public void GenerateImage(Stream outputImage, bool resetStreamPosition = true, ECCLevel eccLevel = ECCLevel.L)
        {
            var hints = new Dictionary<EncodeHintType, object> { { EncodeHintType.CHARACTER_SET, "UTF-8" } };
            var matrix = Encoder.encode(this.content, ToZXing(eccLevel), hints).Matrix;
            var modules = matrix.Width + (2 * QuietZoneModules);
            var info = new SKImageInfo(this.size.X, this.size.Y);
            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false })
            {
                var canvas = surface.Canvas;
                canvas.Clear(SKColors.White);
                var moduleWidth = (float)this.size.X / modules;
                var moduleHeight = (float)this.size.Y / modules;
                for (var y = 0; y < matrix.Height; y++)
                {
                    for (var x = 0; x < matrix.Width; x++)
                    {
                        if (matrix[x, y] == 1)
                        {
                            var left = (x + QuietZoneModules) * moduleWidth;
                            var top = (y + QuietZoneModules) * moduleHeight;
                            canvas.DrawRect(SKRect.Create(left, top, moduleWidth, moduleHeight), paint);
                        }
                    }
                }

                using (var image = surface.Snapshot())
                using (var data = image.Encode(this.format, 100))
                {
                    data.SaveTo(outputImage);
                }
            }

            if (resetStreamPosition)
            {
                outputImage.Position = 0;
            }
        }

        private static ErrorCorrectionLevel ToZXing(ECCLevel level)
        {
            switch (level)
            {
                case ECCLevel.M:
                    return ErrorCorrectionLevel.M;
                case ECCLevel.Q:
                    return ErrorCorrectionLevel.Q;
                case ECCLevel.H:
                    return ErrorCorrectionLevel.H;
                default:
                    return ErrorCorrectionLevel.L;
            }
        }
    }
}
