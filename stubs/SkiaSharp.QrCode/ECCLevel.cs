// Stands in for SkiaSharp.QrCode's ECCLevel.
namespace SkiaSharp.QrCode
{
    /// <summary>Error correction level of a QR code (about 7, 15, 25 and 30 percent of the code may be lost).</summary>
    public enum ECCLevel
    {
        L,
        M,
        Q,
        H,
    }
}
