/*
 * Opens the system Bluetooth settings screen or the PIN code settings screen.
 */
namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    public interface IOpenSettingsService
    {
        void OpenBluetoothSettings();
        void OpenPinCodeSettings();
    }
}
