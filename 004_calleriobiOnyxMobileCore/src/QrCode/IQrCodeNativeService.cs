/*
 * One parameterless call into platform-specific QR code handling.
 */
namespace callerio.biOnyx.Mobile.Core.QrCode
{
    public interface IQrCodeNativeService
    {
        void NativeHandler();
    }
}
