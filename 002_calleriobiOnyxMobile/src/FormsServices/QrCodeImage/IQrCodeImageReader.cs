using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.FormsServices.QrCodeImage
{
    /// <summary>
    /// Lets the user pick an image and reads the QR code in it.
    /// </summary>
    public interface IQrCodeImageReader
    {
        Task<string> PickImageAsync();

        string ReadQrCodeFromFile(string path);
    }
}
