/*
 * Backs a page that shows one device's details: InitializeAsync reads the selected device id from
 * the navigation parameters, fetches that device's information through the device service client,
 * and copies its fields into bindable string properties for the view. Which network addresses are
 * shown depends on the connection type passed in. Commands copy a long-tapped value to the
 * clipboard with a toast, open the list of devices connected to this one, or go back while handing
 * the device id to the previous page. All awaits use ConfigureAwait(true), so property updates and
 * navigation resume on the captured UI context.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Device.Information
{
    public class DeviceInformationPageViewModel
        : PageViewModel, IInitializeAsync
    {
        /// <summary>
        /// The client is read from this provider on each use through DeviceClient, not stored once
        /// at construction.
        /// </summary>
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IClipboard clipboard;

        public DeviceInformationPageViewModel(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<DeviceInformationPageViewModel> logger,
            IClipboard clipboard)
                : base(baseServices)
        {
            // Each injected dependency is rejected at construction if null, so later methods can
            // use the fields without checks.
            this.clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            GoToConnectedDevicesCommand = this.CreateCommand(GoToConnectedDevicesAsync);
            // Bound to a long tap, this command receives the tapped value as its string parameter
            // and copies it.
            LongTapCommand = this.CreateCommand<string>(SaveToClipboardAsync);
            GoBackCommand = this.CreateCommand(GoBackAsync);
        }

        [AllowNull]
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        /// <summary>
        /// Returns the serial number under "SelectedDeviceId", the key InitializeAsync reads, so
        /// the previous page knows which device was shown.
        /// </summary>
        private async Task GoBackAsync()
        {
            var naviParam = new NavigationParameters()
                {
                    { "SelectedDeviceId", Serialnumber },
                };

            await this.NavigationService
                .GoBackAsync(naviParam)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// The copied text is also inserted into the localized ClipboardCopied message, which
        /// appears as a toast for 3000 milliseconds.
        /// </summary>
        private async Task SaveToClipboardAsync(string text)
        {
            await this.clipboard
                .SetTextAsync(text)
                .ConfigureAwait(true);

            await Application.Current.MainPage.DisplayToastAsync(
                string.Format(Translations.ClipboardCopied, text),
                3000).ConfigureAwait(true);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // If "DeviceConnectionState" is absent, connectionState stays null, and the branch
            // below treats that the same as a Bluetooth connection.
            parameters.TryGetValue<Shared.Models.DTO.Device.ConnectionOverviewDTO>("DeviceConnectionState", out var connectionState);

            if (parameters.TryGetValue("SelectedDeviceId", out string deviceId))
            {
                // Set before loading, so GoBack can return the id even if the fetch fails.
                this.Serialnumber = deviceId;

                try
                {
                    this.DeviceInformation = await LoadDeviceInformationAsync(deviceId).ConfigureAwait(true);

                    // The model name is the resource string whose key is the device type enum's
                    // name; ResourceManager.GetString returns null when no entry has that key.
                    this.Modelname = Translations.ResourceManager.GetString(this.DeviceInformation.DeviceInformationDTO.Type.ToString());
                    this.Devicename = this.DeviceInformation?.DeviceInformationDTO?.Name ?? "";
                    this.FirmwareVersion = this.DeviceInformation.DeviceInformationDTO.FirmwareVersion;

                    // If Connected with Bluetooth show WLan Addresses
                    if (connectionState == null
                        || connectionState.Type == Shared.Models.DTO.Device.ConnectionTypeEnum.Bluetooth)
                    {
                        this.WLanIpAddress = this.DeviceInformation.DeviceInformationDTO.WLanIpAddress;
                        this.WLanNetMask = this.DeviceInformation.DeviceInformationDTO.WLanNetMask;
                        this.WLanGateWay = this.DeviceInformation.DeviceInformationDTO.WLanGateWay;
                    }
                    // If Connected connected show Eth Addresses
                    else
                    {
                        // With a non-Bluetooth connection the WLan properties carry the Ethernet
                        // IP, net mask and gateway, so the view shows them in the same fields.
                        this.WLanIpAddress = this.DeviceInformation.DeviceInformationDTO.EthIpAddress;
                        this.WLanNetMask = this.DeviceInformation.DeviceInformationDTO.EthNetMask;
                        this.WLanGateWay = this.DeviceInformation.DeviceInformationDTO.EthGateWay;
                        this.EthMac = this.DeviceInformation.DeviceInformationDTO.EthMac;
                    }

                    this.WLanMac = this.DeviceInformation.DeviceInformationDTO.WLanMac;
                    this.EthMac = this.DeviceInformation.DeviceInformationDTO.EthMac;
                    this.BluetoothMac = this.DeviceInformation.DeviceInformationDTO.BluetoothMac;
                    this.AnonymDeviceID = this.DeviceInformation.DeviceInformationDTO.AnonymDeviceId;
                }
                catch (ForbiddenException)
                {
                    await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // Any other failure is handed to the user interaction service, and the
                    // properties keep their previous values.
                    await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
                }
            }
            else
            {
                // Without a "SelectedDeviceId" parameter nothing is loaded; the missing key is
                // reported through ExceptionHelper against the parameters argument.
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedDeviceId");
            }
        }

        private string serialNumber;
        public string Serialnumber
        {
            get => this.serialNumber;
            set => SetProperty(ref this.serialNumber, value);
        }

        private string modelName;
        public string Modelname
        {
            get => this.modelName;
            set => SetProperty(ref this.modelName, value);
        }

        private string deviceName;
        public string Devicename
        {
            get => deviceName;
            set => SetProperty(ref deviceName, value);
        }

        private string firmwareVersion;
        public string FirmwareVersion
        {
            get => this.firmwareVersion;
            set => SetProperty(ref this.firmwareVersion, value);
        }

        private string wLanIpAddress;
        public string WLanIpAddress
        {
            get => this.wLanIpAddress;
            set => SetProperty(ref this.wLanIpAddress, value);
        }

        private string wLanNetMask;
        public string WLanNetMask
        {
            get => this.wLanNetMask;
            set => SetProperty(ref this.wLanNetMask, value);
        }

        private string wLanGateWay;
        public string WLanGateWay
        {
            get => this.wLanGateWay;
            set => SetProperty(ref this.wLanGateWay, value);
        }

        private string wLanMac;

        public string WLanMac
        {
            get => this.wLanMac;
            set => SetProperty(ref this.wLanMac, value);
        }

        private string ethMac;
        public string EthMac
        {
            get => this.ethMac;
            set => SetProperty(ref this.ethMac, value);
        }

        private string bluetoothMac;
        public string BluetoothMac
        {
            get => this.bluetoothMac;
            set => SetProperty(ref this.bluetoothMac, value);
        }

        private string anonymDeviceId;
        public string AnonymDeviceID
        {
            get => this.anonymDeviceId;
            set => SetProperty(ref this.anonymDeviceId, value);
        }

        private DeviceInformationViewModel deviceInformation;
        public DeviceInformationViewModel DeviceInformation
        {
            get => this.deviceInformation;
            set
            {
                // ConnectedDevicesText and HasConnectedDevices have no backing fields and are
                // computed from DeviceInformation, so their change notices are raised here by
                // hand.
                SetProperty(ref this.deviceInformation, value);
                RaisePropertyChanged(nameof(ConnectedDevicesText));
                RaisePropertyChanged(nameof(HasConnectedDevices));
            }
        }

        /// <summary>
        /// Comparing with true turns any null along the chain into false, so a missing DTO or list
        /// counts as no connected devices.
        /// </summary>
        public bool HasConnectedDevices => this.DeviceInformation?.DeviceInformationDTO?.ConnectedDevices?.Any() == true;
        public string ConnectedDevicesText => GetConnectedDevicesText();

        public ICommand GoToConnectedDevicesCommand { get; }

        public ICommand LongTapCommand { get; }

        public ICommand GoBackCommand { get; }

        private async Task<DeviceInformationViewModel> LoadDeviceInformationAsync(string deviceId)
        {
            // The DTO returned by the service is wrapped in a DeviceInformationViewModel; any
            // exception from the call reaches the catch blocks in InitializeAsync.
            return new DeviceInformationViewModel(await this.DeviceClient.GetDeviceInformationAsync(deviceId, true).ConfigureAwait(true));
        }

        private string GetConnectedDevicesText()
        {
            if (DeviceInformation?.DeviceInformationDTO?.ConnectedDevices == null)
            {
                return string.Empty;
            }
            // A null ConnectedDevices list gives an empty text above. With 3 devices
            // the text is the multiple-form string filled with 3.
            if (DeviceInformation.DeviceInformationDTO.ConnectedDevices.Count == 1)
            {
                return Translations.ConnectedDeviceSingle;
            }
            return string.Format(Translations.ConnectedDeviceMultiple, DeviceInformation.DeviceInformationDTO.ConnectedDevices.Count);
        }

        private async Task GoToConnectedDevicesAsync()
        {
            // The DTO's ConnectedDevices list is passed under the "ConnectedDevices" key to the
            // ConnectedDevicesPage.
            var naviParam = new NavigationParameters
            {
                { "ConnectedDevices", DeviceInformation.DeviceInformationDTO.ConnectedDevices },
            };
            await this.NavigationService
                .NavigateAsync("ConnectedDevicesPage", naviParam)
                .ConfigureAwait(true);
        }
    }
}
