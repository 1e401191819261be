// Stands in for FFImageLoading's FFImageLoading.Cache.CacheType.
namespace FFImageLoading.Cache
{
    /// <summary>Which of the image caches an operation works on.</summary>
    public enum CacheType
    {
        Memory,
        Disk,
        All,
    }
}
