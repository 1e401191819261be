using System;
using System.Globalization;
using System.Threading;
using callerio.biOnyx.Mobile;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Integrity;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Mobile.Core.QrCode;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Droid.PlatformServices;
using callerio.biOnyx.Mobile.FormsServices.QrCodeImage;
using FingerprintDevice;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Shiny;
using Shiny.BluetoothLE.Radio;
using Shiny.Push;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Host
{
    using Device = Xamarin.Forms.Device;

    /// <summary>
    /// The start off Android: what the head's Application class and MainActivity.OnCreate do — Forms' platform,
    /// the Shiny host with the app's startup and the native services, the plugin start-ups, then the App — and a
    /// console in place of the screen (see <see cref="PageText"/>).
    /// </summary>
    public static class Program
    {
        /// <summary>The native services as AndroidInitializer.GetNativeServices names them, with this machine's stand-ins.</summary>
        static void NativeServices(IServiceCollection services) => services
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

        public static void Main()
        {
            // A phone always has a language: where this machine's culture is invariant (LANG=C), English.
            if (string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name))
            {
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture =
                    CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            }
            // Lines typed while a part of the app asks on the console (the sign-in stand-in) go to it.
            var console = Console.In;
            var input = new ConsoleInput();
            Console.SetIn(input);
            var loop = new MainLoop();
            Start(loop);
            var view = new PageText();

            new Thread(() =>
            {
                loop.WaitIdle();
                while (true)
                {
                    if (!input.Asking)
                    {
                        string shown = null;
                        loop.Send(_ => view.Render(), null);
                        loop.WaitIdle();
                        loop.Send(_ => shown = view.Render(), null);
                        Console.Write(shown);
                    }
                    Console.Write("> ");
                    var line = console.ReadLine();
                    if (line != null && input.Asking)
                    {
                        input.Answer(line);
                        loop.WaitIdle();
                        continue;
                    }
                    if (line == null || line.Trim() == "quit")
                    {
                        loop.Stop();
                        return;
                    }
                    string message = null;
                    loop.Send(_ => message = view.Execute(line), null);
                    if (message != null)
                    {
                        Console.WriteLine(message);
                    }
                    loop.WaitIdle();
                }
            }) { IsBackground = true }.Start();
            loop.Run();
        }

        /// <summary>Gives Forms this machine's platform and queues the start of the App on the loop.</summary>
        public static void Start(MainLoop loop)
        {
            Device.PlatformServices = new ConsolePlatformServices(loop);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ConsoleSystemResources>();
            loop.Enqueue(() =>
            {
                ShinyHost.Init(new HostPlatform(), new AppShinyStartup(), NativeServices);
                // The fingerprint device in range of this machine's radio, with the memory it kept.
                var device = FingerprintDeviceStandIn.PlugIn(BleRadio.Current, new FingerprintDeviceOptions { StateFile = FingerprintDeviceOptions.DefaultStateFile }, ShinyHost.Resolve<ILoggerFactory>());
                new XCTInitCaller().CallInit();
                Application.Current = new App();
                // Its cloud link reaches the cloud where the app's backend is.
                device.State.Options.CloudUri = new Uri(ShinyHost.Resolve<DataAccessConfiguration>().ApplicationApiBackendUri, "/");
                Application.Current.SendStart();
                RequestPushToken();
            });
        }

        /// <summary>What the head does with the push service's token once the App is loaded.</summary>
        static async void RequestPushToken()
        {
            var installation = ShinyHost.Resolve<IDeviceInstallationService>();
            if (installation != null && installation.NotificationsSupported)
            {
                var access = await ShinyHost.Resolve<IPushManager>().RequestAccess().ConfigureAwait(true);
                installation.Token = access.RegistrationToken ?? string.Empty;
            }
        }
    }
}
