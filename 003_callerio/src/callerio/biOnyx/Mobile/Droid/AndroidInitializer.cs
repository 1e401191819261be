/*
 * Returns the Android half of dependency-injection setup as a delegate instead of registering
 * anything directly, so whoever holds an IServiceCollection can apply it later. Each platform
 * interface is mapped to its Android implementation as a singleton, so one instance is shared per
 * built container.
 */
using System;
using callerio.biOnyx.Mobile.Core.Integrity;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Mobile.Core.QrCode;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Droid.PlatformServices;
using callerio.biOnyx.Mobile.FormsServices.QrCodeImage;
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup;
using FFImageLoading.Forms.Platform;
using Plugin.Fingerprint;
using XamEffects.Droid;
using ZXing.Net.Mobile.Forms.Android;
using Android.Content;
using Android.OS;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF.Material.Droid;
using callerio.biOnyx.Mobile.Core;


namespace callerio.biOnyx.Mobile.Droid
{
    public static class AndroidInitializer
    {
        public static Action<IServiceCollection> GetNativeServices()
        {
            // Nothing is registered while this method runs; the lambda only executes when invoked
            // with a collection, and a later registration of the same interface adds another
            // descriptor that single-service resolution prefers over this one.
            Action<IServiceCollection> services = services => services
                .AddSingleton<INativeBackupService, AndroidBackupService>()
                .AddSingleton<IQrCodeNativeService, QrCodeNativeService>()
                .AddSingleton<IDeviceInstallationService, DeviceInstallationService>()
                .AddSingleton<IIntegrityService, PlayIntegrityService>()
                .AddSingleton<IOpenSettingsService, OpenSettingsService>()
                .AddSingleton<IAdvancedDialogService, AdvancedDialogService>()
                .AddSingleton<IPermission, BlePermission>()
                .AddSingleton<IUiRootObject, AndroidMainActivity>()
                .AddSingleton<IStatusBarService, StatusBarService>()
                .AddSingleton<IRgbLuminanceSourceReader, RgbLuminanceSourceReader>()
                .AddSingleton<ICloseApplication, CloseApplication>();
            return services;
        }
    }
}
