// Stand-ins for the Android head's native services, which can't be built here: each does for this machine what
// the phone's service does for the app, or plainly nothing where this machine has no such thing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Integrity;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Mobile.Core.QrCode;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Shared.Models.DTO.PushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Droid.PlatformServices
{
    /// <summary>The phone's system backup: this machine keeps no system backup, so nothing is stored or restored.</summary>
    public class AndroidBackupService : INativeBackupService
    {
        public void AndroidNotifySystemBackupIsWished()
        {
        }

        public void IosStoreKeyAndNotifySystemBackupIsWished(string key, string value)
        {
        }

        public string IosRestoreBackupKey(string key) => null;
    }

    /// <summary>The native QR-code scanner set-up: nothing to set up here.</summary>
    public class QrCodeNativeService : IQrCodeNativeService
    {
        public void NativeHandler()
        {
        }
    }

    /// <summary>
    /// This installation for push notifications: a device id kept in the preferences, and the token that the host
    /// hands on from the push stand-in as the phone's start hands on the Firebase token.
    /// </summary>
    public class DeviceInstallationService : IDeviceInstallationService
    {
        const string DeviceIdKey = "native_device_id";
        string token;

        public event EventHandler<TokenAcquiredEventArgs> TokenAcquired;

        public string Token
        {
            get => token;
            set
            {
                token = value;
                TokenAcquired?.Invoke(this, new TokenAcquiredEventArgs(value));
            }
        }

        public bool NotificationsSupported => true;

        public string GetDeviceId()
        {
            var id = Preferences.Get(DeviceIdKey, null);
            if (id == null)
            {
                id = Guid.NewGuid().ToString("N");
                Preferences.Set(DeviceIdKey, id);
            }
            return id;
        }

        public DeviceInstallationDTO GetDeviceInstallation(Guid userObjectId) => new DeviceInstallationDTO
        {
            InstallationId = GetDeviceId(),
            Platform = "fcm",
            PushChannel = Token,
            Templates = new List<NotificationTemplateDTO>(),
            UserObjectId = userObjectId,
        };

        public void SetTokenWithoutAcquiredEvent(string token) => this.token = token;
    }

    /// <summary>The phone's integrity attestation: this machine has no such feature.</summary>
    public class PlayIntegrityService : IIntegrityService
    {
        public bool HasIntegrityFeature() => false;

        public Task<string> DoIntegrityCheckAsync(string nonce) => throw new NotSupportedException("No integrity attestation on this machine.");
    }

    /// <summary>The phone's settings pages: shown as a line on the console.</summary>
    public class OpenSettingsService : IOpenSettingsService
    {
        public void OpenBluetoothSettings() => Console.WriteLine("(Bluetooth settings)");

        public void OpenPinCodeSettings() => Console.WriteLine("(PIN code settings)");
    }

    /// <summary>The phone's dialog with several buttons: a Forms action sheet, answered on the console.</summary>
    public class AdvancedDialogService : IAdvancedDialogService
    {
        public Task<string> DisplayDialogAsync(string title, string message, string cancelButton, string destroyButton, params string[] otherButtons) =>
            Application.Current.MainPage.DisplayActionSheet(title + ": " + message, cancelButton, destroyButton, otherButtons);

        public async Task<string> DisplayDialogAsync(string title, string message, params KeyValuePair<string, Func<Task>>[] buttons)
        {
            var chosen = await Application.Current.MainPage.DisplayActionSheet(title + ": " + message, null, null, buttons.Select(b => b.Key).ToArray()).ConfigureAwait(true);
            var button = buttons.FirstOrDefault(b => b.Key == chosen);
            if (button.Value != null)
            {
                await button.Value().ConfigureAwait(true);
            }
            return chosen;
        }
    }

    /// <summary>The Bluetooth permission: granted, as every permission on this machine.</summary>
    public class BlePermission : IPermission
    {
        public Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
    }

    /// <summary>The root UI object: the Forms application.</summary>
    public class AndroidMainActivity : IUiRootObject
    {
        public object UiRootObject => Application.Current;
    }

    /// <summary>The status bar: this machine has none.</summary>
    public class StatusBarService : IStatusBarService
    {
        public void SetStatusBarColor(System.Drawing.Color statusBarColor)
        {
        }
    }

    /// <summary>Closing the app: ends the Forms application, and with it the host.</summary>
    public class CloseApplication : ICloseApplication
    {
        public void CloseApp() => Xamarin.Forms.Device.PlatformServices.QuitApplication();
    }
}

namespace callerio.biOnyx.Mobile.FormsServices.QrCodeImage
{
    /// <summary>Reads an image file with SkiaSharp into ZXing's luminance source, as the phone does with its bitmaps.</summary>
    public class RgbLuminanceSourceReader : IRgbLuminanceSourceReader
    {
        public ZXing.RGBLuminanceSource GetRGBLuminanceSource(string path)
        {
            using var bitmap = SkiaSharp.SKBitmap.Decode(path);
            var bytes = new byte[bitmap.Width * bitmap.Height * 4];
            int i = 0;
            foreach (var pixel in bitmap.Pixels)
            {
                bytes[i++] = pixel.Blue;
                bytes[i++] = pixel.Green;
                bytes[i++] = pixel.Red;
                bytes[i++] = pixel.Alpha;
            }
            return new ZXing.RGBLuminanceSource(bytes, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
        }
    }
}
