using ZXing;

namespace callerio.biOnyx.Mobile.FormsServices.QrCodeImage
{
    /// <summary>
    /// Reads an image file into the luminance source that the QR-code decoder works on; each platform decodes
    /// images its own way.
    /// </summary>
    public interface IRgbLuminanceSourceReader
    {
        RGBLuminanceSource GetRGBLuminanceSource(string path);
    }
}
