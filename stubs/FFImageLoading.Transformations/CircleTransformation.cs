// Stands in for FFImageLoading.Transformations' CircleTransformation.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>Crops an image to a circle.</summary>
    public class CircleTransformation : ITransformation
    {
        public string Key => "CircleTransformation";
    }
}
