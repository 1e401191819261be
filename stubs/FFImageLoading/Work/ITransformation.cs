// Stands in for FFImageLoading's FFImageLoading.Work.ITransformation.
namespace FFImageLoading.Work
{
    /// <summary>A change applied to an image after it is loaded (a crop, a tint...).</summary>
    public interface ITransformation
    {
        /// <summary>Gets the key that tells transformations apart in the image cache.</summary>
        string Key { get; }
    }
}
