/*
 * Asks the user for an image from the gallery and returns its raw bytes.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.ImageProvider
{
    public interface IGalleryService
    {
        Task<byte[]> RequestImageFromGalleryAsync();
    }
}
