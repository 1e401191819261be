// Stands in for SkiaSharp.QrCode's Vector2Slim.
namespace SkiaSharp.QrCode.Image
{
    /// <summary>A size in whole pixels.</summary>
    public struct Vector2Slim
    {
        public Vector2Slim(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }
}
