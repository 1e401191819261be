// Stands in for FFImageLoading's ImageService (the image loader and its caches).
using System.Threading.Tasks;
using FFImageLoading.Cache;

namespace FFImageLoading
{
    /// <summary>
    /// The image loader. No renderer loads images here, so no image is cached and invalidating
    /// a cache has nothing to clear.
    /// </summary>
    public class ImageService
    {
        private static readonly ImageService instance = new ImageService();

        public static ImageService Instance => instance;

        /// <summary>Clears the given caches, so that images are loaded anew from their sources.</summary>
        public Task InvalidateCacheAsync(CacheType cacheType)
        {
            return Task.CompletedTask;
        }
    }
}
