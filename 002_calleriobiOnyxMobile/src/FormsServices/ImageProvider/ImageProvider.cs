using System;
using System.IO;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.ImageProvider;
using SkiaSharp;

namespace callerio.biOnyx.Mobile.FormsServices.ImageProvider
{
    /// <summary>
    /// Provides an image stream from external service.
    /// </summary>
    public class ImageProvider : IImageProvider
    {
        private const int ImageQuality = 100;

        private IGalleryService ImageGalleryService { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageProvider"/> class.
        /// </summary>
        /// <param name="imageGalleryService">The gallery or camera api for images.</param>
        public ImageProvider(IGalleryService imageGalleryService)
        {
            ImageGalleryService = imageGalleryService ?? throw new ArgumentNullException(nameof(imageGalleryService));
        }

        /// <summary>
        /// Crops and Resizes an Image.
        /// </summary>
        /// <remarks>
        /// This will:
        /// 1. Crop the image into the center and out take <see cref="CropSize"/>
        /// 2. Resize the image to given <paramref name="downsampleSize"/>.
        /// 3. Create a qudratic image with the resized <paramref name="downsampleSize"/>.
        /// </remarks>
        /// <param name="cropSize">The <see cref="CropSize"/> - Defaults to: Medium - Half size of the given image as cropping size.</param>
        /// <param name="downsampleSize">The size for the down sample resize applies to both axis - Defalut 400px.</param>
        /// <returns>The cropped and resized image as Stream.</returns>
        public async Task<Stream> GetCroppedImageStreamAsync(CropSize cropSize = CropSize.Medium, int downsampleSize = 400)
        {
            var bufferRaw = await ImageGalleryService.RequestImageFromGalleryAsync().ConfigureAwait(true);

            // A null buffer means no image was picked, and the caller gets null instead of a
            // stream.
            if (bufferRaw == null)
            {
                return null;
            }

            var resized = CropAndDownsampleImage(bufferRaw, cropSize, downsampleSize);

            var data = SKImage
                .FromBitmap(resized!)
                .Encode(SKEncodedImageFormat.Jpeg, ImageQuality)
                .AsStream();

            return data;
        }

        private static SKBitmap? CropAndDownsampleImage(byte[] buffer, CropSize cropSize, int downsampleSize = 400)
        {
            var sourceImage = SKImage.FromBitmap(SKBitmap.Decode(buffer));

            // A larger divisor takes a smaller centre square; Small uses the whole shorter side.
            int divisor;
            switch (cropSize)
            {
                case CropSize.Small:
                    divisor = 1;
                    break;
                case CropSize.Medium:
                    divisor = 2;
                    break;
                case CropSize.Large:
                    divisor = 3;
                    break;
                case CropSize.TooLarge:
                    divisor = 4;
                    break;
                default:
                    throw new ArgumentException($"The given CropSize {cropSize} is not supported.");
            }

            var deltaHeight = sourceImage.Height / divisor;
            var deltaWidth = sourceImage.Width / divisor;

            // The shorter side wins, so the crop is square. For example, 4000x3000 with Medium
            // gives 1500x1500.
            if (deltaHeight < deltaWidth)
            {
                deltaWidth = deltaHeight;
            }
            else if (deltaHeight > deltaWidth)
            {
                deltaHeight = deltaWidth;
            }

            // Integer division centres the square; in the 4000x3000 Medium case the origin is
            // (1250, 750).
            var centerX = (sourceImage.Width - deltaWidth) / 2; // Get center
            var centerY = (sourceImage.Height - deltaHeight) / 2; // Get center

            // The resize ignores the crop's size and always gives a downsampleSize square, so
            // small crops are scaled up.
            return SKBitmap
                .FromImage(sourceImage.Subset(SKRectI.Create(centerX, centerY, deltaWidth, deltaHeight)))
                .Resize(new SKImageInfo(downsampleSize, downsampleSize), SKFilterQuality.Medium);
        }
    }
}
