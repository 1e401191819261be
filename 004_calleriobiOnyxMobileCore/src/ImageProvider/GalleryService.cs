using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Core.ImageProvider
{
    /// <summary>
    /// Lets the user pick a photo from the phone's gallery and reads it whole. Returns null when
    /// the user picks nothing.
    /// </summary>
    public class GalleryService : IGalleryService
    {
        public async Task<byte[]> RequestImageFromGalleryAsync()
        {
            var photo = await MediaPicker.PickPhotoAsync().ConfigureAwait(true);
            if (photo is null)
            {
                return null;
            }

            using (var stream = await photo.OpenReadAsync().ConfigureAwait(true))
            using (var buffer = new MemoryStream())
            {
                await stream.CopyToAsync(buffer).ConfigureAwait(true);
                return buffer.ToArray();
            }
        }
    }
}
