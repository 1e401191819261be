/*
 * Backs a page where the user edits the schedule for automatic device updates and authorizes
 * pending device updates. On navigation it builds one chip per weekday, loads the stored update
 * settings from the device service client and copies them into bindable properties, then loads the
 * devices waiting for an update. Saving writes the edited properties back into the same settings
 * object that was loaded, sends it to the service and navigates back. Updating devices sends each
 * listed device with its desired version, then opens the background update page. During loading
 * and saving, a ForbiddenException leads to the logged-out page and any other exception shows a
 * data access error.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.TimePeriod;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    public class UpdateCenterPageViewModel : PageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        /// <summary>
        /// Read through the provider on every use, so each call goes to whatever client the
        /// provider holds at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        private IList<DeviceUpdateViewModel> devices;
        private IList<DayChipViewModel> selectedDaysOfTheWeek;
        private TimeSpan startTime;
        private bool useAutomaticUpdates;
        /// <summary>
        /// Set only by a successful load in HandleOnNavigatedToAsync;
        /// SaveAutomaticUpdateSettingsAsync changes and resends this same instance.
        /// </summary>
        private DeviceUpdateSettingsDTO settings;

        /// <summary>
        /// Computed on each read; the Devices setter raises a change for it, since it depends only
        /// on the device count.
        /// </summary>
        public double CollectionHeight => this.CalculateCollectionHeight();

        public bool UseAutomaticUpdates
        {
            get => this.useAutomaticUpdates;
            set => this.SetProperty(ref this.useAutomaticUpdates, value);
        }

        public TimeSpan StartTime
        {
            get => this.startTime;
            set => this.SetProperty(ref this.startTime, value);
        }

        public IList<DayChipViewModel> SelectedDaysOfTheWeek
        {
            get => this.selectedDaysOfTheWeek;
            set => this.SetProperty(ref this.selectedDaysOfTheWeek, value);
        }

        public IList<DeviceUpdateViewModel> Devices
        {
            get => this.devices;
            set
            {
                this.SetProperty(ref this.devices, value);
                // Bindings must re-read the height whenever the list is replaced, otherwise the
                // collection keeps its old size.
                this.RaisePropertyChanged(nameof(CollectionHeight));
            }
        }

        public ICommand SaveAndBackCommand { get; }
        public ICommand UpdateDevicesCommand { get; }

        public UpdateCenterPageViewModel(IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<UpdateCenterPageViewModel> logger) : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.SaveAndBackCommand = this.CreateCommand(this.SaveAndBackAsync);
            // Enabled only while the list has entries; ObservesProperty re-checks that each time
            // Devices raises a change, including the replacement after loading.
            this.UpdateDevicesCommand = this.CreateCommand(this.UpdateDevicesAsync, () => this.Devices.Count > 0).ObservesProperty(() => this.Devices);

            // Starts empty so the command's Count check and the height calculation have a list
            // before loading finishes.
            this.Devices = new List<DeviceUpdateViewModel>();
        }

        /// <summary>
        /// The override returns void, so the awaitable work lives in HandleOnNavigatedToAsync.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            await this.HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        public async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {

            // Rebuilt on every navigation as seven chips in DayOfWeek order, Sunday through
            // Saturday, before SetSelectedDays marks the stored days.
            this.SelectedDaysOfTheWeek = Enum.GetValues(typeof(DayOfWeek))
                .OfType<DayOfWeek>()
                .Select(d => new DayChipViewModel(d))
                .ToList();

            try
            {
                var settings = await this.DeviceClient.GetDeviceUpdateSettingsAsync().ConfigureAwait(true);

                this.settings = settings;
                this.UseAutomaticUpdates = this.settings.UseAutomaticUpdate;
                // The stored start time is read back converted to the local zone, the reverse of
                // SetAutoUpdateStartTimeUtc on save.
                this.StartTime = this.settings.GetAutoUpdateStartTimeLocal(TimeZoneInfo.Local);
                this.SetSelectedDays(this.settings.AutoUpdateStartDays);

                // Devices are fetched only after the settings load succeeds; if that call throws,
                // the device list stays as it was.
                var devices = await this.DeviceClient.GetDevicesReadyForUpdateAsync().ConfigureAwait(true);

                this.Devices = new ObservableCollection<DeviceUpdateViewModel>(devices.Select(d => new DeviceUpdateViewModel(d.DeviceName, d.DeviceId, d.CurrentVersion, d.DesiredVersion)));

            }
            catch (ForbiddenException)
            {
                await this.NavigationService.NavigateAsync(Constants.NavigationConstants.UserLoggedOut).ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                await this.userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exc).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Marks the chip whose Day matches each stored day; a repeated day just selects the same
        /// chip again.
        /// </summary>
        private void SetSelectedDays(IEnumerable<DayOfWeek> autoUpdateStartDays)
        {
            foreach (var item in autoUpdateStartDays)
            {
                var chip = this.SelectedDaysOfTheWeek.FirstOrDefault(d => d.Day.Equals(item));
                chip.IsSelected = true;
            }
        }

        private async Task SaveAndBackAsync()
        {
            await this.SaveAutomaticUpdateSettingsAsync().ConfigureAwait(true);

            // Runs even when saving failed, because SaveAutomaticUpdateSettingsAsync handles its
            // own errors and does not rethrow.
            await this.NavigationService.GoBackAsync().ConfigureAwait(true);
        }

        private async Task SaveAutomaticUpdateSettingsAsync()
        {
            try
            {
                // When enabled, the page's time and days replace the stored ones; for example,
                // Friday and Monday selected yields AutoUpdateStartDays of Monday then Friday, in
                // chip order.
                if (this.UseAutomaticUpdates)
                {
                    this.settings.SetAutoUpdateStartTimeUtc(this.StartTime, TimeZoneInfo.Local); // assumes we are working with local times
                    this.settings.AutoUpdateStartDays = this.SelectedDaysOfTheWeek.Where(d => d.IsSelected).Select(d => d.Day).ToArray();
                    this.settings.UseAutomaticUpdate = this.UseAutomaticUpdates;
                }
                else
                {
                    // When disabled, the page's time and day choices are dropped: the stored time
                    // is converted to local and written back, and the stored days stay as loaded.
                    this.settings.UseAutomaticUpdate = this.UseAutomaticUpdates;
                    var local = this.settings.GetAutoUpdateStartTimeLocal(TimeZoneInfo.Local);
                    this.settings.SetAutoUpdateStartTimeUtc(local, TimeZoneInfo.Local);
                }

                await this.DeviceClient.CreateOrUpdateDeviceUpdateSettingsAsync(this.settings).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await this.NavigationService.NavigateAsync(Constants.NavigationConstants.UserLoggedOut).ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                await this.userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exc).ConfigureAwait(true);
            }
        }

        private async Task UpdateDevicesAsync()
        {
            var deviceUpdateDtos = this.Devices.Select(d => new DeviceUpdateAuthorizeDTO()
            {
                DeviceId = d.DeviceId,
                DesiredVersion = d.DesiredVersion,
            })
            .ToList();

            // With an empty list there is nothing to authorize, so neither the service call nor
            // the navigation happens.
            if (!deviceUpdateDtos.Any())
            {
                return;
            }

            await this.DeviceClient.AuthorizeDevicesUpdateAsync(deviceUpdateDtos).ConfigureAwait(true);

            await this.NavigationService.NavigateAsync(Constants.NavigationConstants.Device.BackgroundUpdatePage).ConfigureAwait(true);
        }

        private double CalculateCollectionHeight()
        {
            // 100 is both the empty-state height and the base that each device adds to.
            if (this.Devices == null || this.Devices.Count == 0)
            {
                return 100;
            }

            double staticHeight = 100;

            foreach (var device in this.Devices)
            {
                // Each device adds 84 (a 42 card plus 32 and 10 margins), so three devices give
                // 100 + 3 × 84 = 352.
                staticHeight += 42 + //card height
                                32 + //upper margin
                                10; //lower margin
            }

            return staticHeight;
        }
    }
}
