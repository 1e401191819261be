/*
 * Returns a cropped image stream; the defaults are CropSize.Half and a downsample size of 400.
 */
using System.IO;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.ImageProvider
{
    public interface IImageProvider
    {
        Task<Stream> GetCroppedImageStreamAsync(CropSize cropSize = CropSize.Half, int downsampleSize = 400);
    }
}
