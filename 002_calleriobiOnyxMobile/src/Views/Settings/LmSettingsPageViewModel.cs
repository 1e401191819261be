/*
 * Builds the local-mode settings screen as a tree of grouped list items and handles the actions on
 * it. The constructor only wires commands, the version text and the external links.
 * InitializeAsync then loads the current user and calls GenerateGroupItems, which needs both
 * CurrentUser and ExternalLinks to be set first. The user's role decides which groups appear.
 * Every command either navigates with the Prism navigation service or works through the clipboard,
 * the app state or the reconnect service.
 */
using DynamicData;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.ExternalLinks;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.Core.UserInteraction;

using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.Settings
{

	/// <summary>
	/// The page binds to GroupedItems and the group properties, and they stay null until
	/// InitializeAsync has finished.
	/// </summary>
	public class LmSettingsPageViewModel
		: PageViewModel, IInitializeAsync
	{

		private readonly IUserInteractionService userInteractionService;

		private readonly IRuntimePlatform runtimePlatform;

		private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;

		private readonly IReconnectService reconnectService;
		private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizer;
		private readonly IAppStateService appStateService;
		private readonly IClipboard clipboard;

		/// <summary>
		/// Each access goes through the provider's ServiceClient, so the client is resolved at the
		/// time of the call and not held in a field.
		/// </summary>
		private IStateSynchronizer StateSynchronizer => stateSynchronizer.ServiceClient;

		public string ApplicationVersionInfo { get; }

		private bool showRegionInfo = false;

		// Holen der Höhe, hier zurzeit nicht mehr verwendet
		private int rowHeigth;

		/// <summary>
		/// RaisePropertyChanged fires on every set, even when the value is unchanged. The
		/// SetProperty-based properties below only notify when the value differs.
		/// </summary>
		public int RowHeigth
		{
			get
			{
				return this.rowHeigth;
			}
			set
			{
				rowHeigth = value;
				this.RaisePropertyChanged(nameof(RowHeigth));
			}
		}

		public bool ShowRegionInfo
		{
			get => showRegionInfo;
			set => this.SetProperty(ref showRegionInfo, value);
		}

        private User currentUser;

        public User CurrentUser
        {
            get => currentUser;
            set => this.SetProperty(ref currentUser, value);
        }

        private IEnumerable<LinkViewModel> externalLinks;
		/// <summary>
		/// Holds the deferred Select built in the constructor. Every enumeration therefore creates
		/// new LinkViewModel instances with new commands. It is null when no link configuration was
		/// injected.
		/// </summary>
		public IEnumerable<LinkViewModel> ExternalLinks
		{
			get => externalLinks;
			set => SetProperty(ref externalLinks, value);
		}
		private GroupedItemsOverviewViewModel groupedItems;

		public GroupedItemsOverviewViewModel GroupedItems
		{
			get => groupedItems;
			set => SetProperty(ref groupedItems, value);
		}

		private GroupedItemViewModel smarthomeGroup;

		public GroupedItemViewModel SmartHomeGroup
		{
			get => smarthomeGroup;
			set => SetProperty(ref smarthomeGroup, value);
		}

		private GroupedItemViewModel supportAndHelpGroup;

		public GroupedItemViewModel SupportAndHelpGroup
		{
			get => supportAndHelpGroup;
			set => SetProperty(ref supportAndHelpGroup, value);
		}

		private GroupedItemViewModel versionInfoGroup;

		public GroupedItemViewModel VersionInfoGroup
		{
			get => versionInfoGroup;
			set => SetProperty(ref versionInfoGroup, value);
		}

		private GroupedItemViewModel buttonGroup;

		public GroupedItemViewModel ButtonGroup
		{
			get => buttonGroup;
			set => SetProperty(ref buttonGroup, value);
		}


		private GroupedItemViewModel adminSystemGroup;

		public GroupedItemViewModel AdminSystemGroup
		{
			get => adminSystemGroup;
			set => SetProperty(ref adminSystemGroup, value);
		}

        private GroupedItemViewModel userSystemGroup;

        public GroupedItemViewModel UserSystemGroup
        {
            get => userSystemGroup;
            set => SetProperty(ref userSystemGroup, value);
        }


        public ICommand BackupSettingCommand { get; }

		/// <summary>
		/// The bool parameter picks the path after disconnecting: false goes to the welcome page,
		/// true goes to the device search for a reconnect.
		/// </summary>
		public ICommand DisconnectCommand { get; set; }

		public ICommand ShowDeviceFirmwareUpdateCenterCommand { get; }
		
		public ICommand SecuritySettingCommand { get; }

		public ICommand UpgradeToComfortModeCommand { get; }

		/// <summary>
		/// Takes the text to copy as its command parameter; see SaveToClipboardAsync.
		/// </summary>
		public ICommand LongPressCommand { get; }

		public ICommand AboutUsCommand { get; }

		
		public ICommand BackCommand { get; }

		/// <summary>
		/// No async work runs here. User-dependent content is built later in InitializeAsync, so
		/// the constructor can finish before any service call completes.
		/// </summary>
		public LmSettingsPageViewModel(
			IUserInteractionService userInteractionService,
			IBaseServices baseServices,
			IRuntimePlatform runtimePlatform,
			ExternalLinkConfiguration externalLinkConfiguration,
			IApplicationInfo appInfo,
			IClipboard clipboard,
			IKnownConnectedDevicesService knownConnectedDevicesClient,
			IServiceClientProvider<IStateSynchronizer> stateSynchronizer,
			IAppStateService appStateService,
			IReconnectService reconnectService)
			: base(baseServices)
		{
			this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
			this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
			this.clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
			
			this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
			this.stateSynchronizer = stateSynchronizer ?? throw new ArgumentNullException(nameof(stateSynchronizer));
			this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
			this.appStateService = appStateService;

			BackupSettingCommand = this.CreateCommand(this.GoToBackupAsync);
			DisconnectCommand = this.CreateCommand<bool>(this.OnDisconnectCommandAsync);
			ShowDeviceFirmwareUpdateCenterCommand = this.CreateCommand(this.ShowDeviceFirmwareUpdateCenterAsync);
			SecuritySettingCommand = this.CreateCommand(this.OnSecuritySettingAsync);
			LongPressCommand = this.CreateCommand<string>(this.SaveToClipboardAsync);
			UpgradeToComfortModeCommand = this.CreateCommand(this.UpgradeToComfortModeAsync);
			AboutUsCommand = CreateCommand(OnAboutUsAsync);
			BackCommand = CreateCommand(BackAsync);

			// GetAppVersionInfo throws ArgumentNullException for a null appInfo, so construction
			// fails at once instead of showing an empty version label.
			ApplicationVersionInfo = GetAppVersionInfo(appInfo);

			// The null-conditional leaves ExternalLinks null when externalLinkConfiguration is
			// null. Each link's command builds an absolute Uri from link.Link only when tapped, so
			// a malformed link string throws UriFormatException at tap time, not here.
			ExternalLinks = externalLinkConfiguration?.SettingsPageLinks.Select(link => new LinkViewModel(link)
			{
				GoToCommand = this.CreateCommand(() =>
				{
					return this.runtimePlatform.OpenUriAsync(new Uri(link.Link));
				})
			});
		}

        /// <summary>
        /// The tuple's LocalModeSystem part is discarded. ConfigureAwait(true) resumes on the
        /// captured context, so the bound properties set afterwards are raised there.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            (User user, LocalModeSystem localModeSystem) = await this.StateSynchronizer.GetCurrentUserAsync()
                .ConfigureAwait(true);

            this.CurrentUser = user;

            GenerateGroupItems();
        }
        /// <summary>
        /// Replaces every group property with new instances on each call, so earlier collections
        /// are not reused.
        /// </summary>
        private void GenerateGroupItems()
        {
			var title = Translations.Smarthome;
            SmartHomeGroup = new GroupedItemViewModel(
                   new ObservableCollection<ListItemViewModel>()
                   {
                        new ListItemViewModel { Type = typeof(ClickCard), Command = UpgradeToComfortModeCommand, Header = Translations.SmartHomeConnections, ImageKey = "SmartHomeConnectIcon" , HasComfortModeChip = true}
                   }, title)
            {
                // Visible only when a device connection exists and it is not in
                // IsChargeablePlusMode. With no connection the group is hidden.
                IsVisible = appStateService.CurrentDeviceConnection is not null
                                                ? !appStateService.CurrentDeviceConnection.IsChargeablePlusMode
            : false
            };

			// This Select is also deferred. It runs when ForEach copies it into helpItems1, and it
			// enumerates ExternalLinks again, which builds fresh link view models whose commands
			// are the ones bound here.
			var helpItems = ExternalLinks.Select(e =>
			  new ListItemViewModel { Type = typeof(ClickCard), Command = e.GoToCommand, Header = e.ExternalLink.Title, ImageKey = e.ExternalLink.Icon, IsImageFromAssets = true });

            ObservableCollection<ListItemViewModel> helpItems1 = new();

            helpItems.ForEach(helpItems1.Add);
            // Added after the links, so "About" is always the last item in the support group.
            // Example: two configured links give three items.
            helpItems1.Add(new ListItemViewModel
			{ Type = typeof(ClickCard), Command = AboutUsCommand, Header = Translations.AboutCallerio, ImageKey = "CallerioIcon" });

             title = Translations.SupportAndHelp;
			SupportAndHelpGroup = new GroupedItemViewModel(helpItems1, title);

            // A null title gives a header-less group of two centered, semi-transparent labels: the
            // mode text and the version string.
            GroupedItemViewModel groupedVersionInfo = new GroupedItemViewModel(
                   new ObservableCollection<ListItemViewModel>()
                   {
                        new ListItemViewModel { Type = typeof(Label), Header = Translations.LmBionyxModeInfo, StyleKey = "MediumBoldTextStyle", Opacity = 0.5, HorizontalOptions = LayoutOptions.Center},
                        new ListItemViewModel { Type = typeof(Label), Header = ApplicationVersionInfo, StyleKey = "MediumBoldTextStyle", Opacity = 0.5, HorizontalOptions = LayoutOptions.Center}
                   }, null)
            {
                HorizontalOptions = LayoutOptions.Center
            };
			VersionInfoGroup = groupedVersionInfo;

            // Both buttons share DisconnectCommand and differ only in CommandParameter: false only
            // disconnects, true disconnects and then searches for another device.
            GroupedItemViewModel groupedButtons = new GroupedItemViewModel(
                   new ObservableCollection<ListItemViewModel>()
                   {
                        new ListItemViewModel { Type = typeof(Button), Command = DisconnectCommand, CommandParameter = false, Header = Translations.DisconnectBleConnection, StyleKey = "DeleteButtonStyle"},
                        new ListItemViewModel { Type = typeof(Button), Command = DisconnectCommand, CommandParameter = true, Header = Translations.ConnectToOtherDevice, StyleKey = "SecondaryButtonStyle"},

                   }, null);
			ButtonGroup = groupedButtons;

            title = Translations.System;
            GroupedItemViewModel groupedItemViewModelUserSystem = new(
                new ObservableCollection<ListItemViewModel>
				{
					new ListItemViewModel{ Type = typeof(ClickCard), Command = BackupSettingCommand, Header = Translations.CoupleQRCode, ImageKey = "QrCodeIcon"},
				}, title);
			UserSystemGroup = groupedItemViewModelUserSystem;

            title = Translations.System;
            GroupedItemViewModel groupedItemViewModel = new(
                new ObservableCollection<ListItemViewModel>
                {
                    new ListItemViewModel{ Type = typeof(ClickCard), Command = ShowDeviceFirmwareUpdateCenterCommand, Header = Translations.SystemUpdate, ImageKey = "DeviceFirmwareUpdateIconYellow"}
                }, title);
            AdminSystemGroup = groupedItemViewModel;

            // Copies the QR-code item into the admin system group after the firmware-update item.
            // Admins thus see two items, SystemUpdate then CoupleQRCode, and the same
            // ListItemViewModel instance sits in both collections.
            AdminSystemGroup.ListItems.AddRange(UserSystemGroup.ListItems);

            // Admins get System, SmartHome, Security, Support, Upgrade, then Version and Buttons,
            // which is seven groups. Everyone else gets Support, Version and Buttons, which is
            // three.
            if (CurrentUser.Role == UserRole.Administrator)
            {
                ObservableCollection<GroupedItemViewModel> groupedItems = new()
                {
                    AdminSystemGroup
                };

                title = Translations.Smarthome;
                GroupedItemViewModel smartHomeViewModel = new(
                    new ObservableCollection<ListItemViewModel>()
                    {
                        new ListItemViewModel { Type = typeof(ClickCard), Command = UpgradeToComfortModeCommand, Header = Translations.SmartHomeConnections, ImageKey = "SmartHomeConnectIcon" , HasComfortModeChip = true}
                    }, title)
                {
                    // Uses the same visibility rule as SmartHomeGroup, but on a separate instance
                    // that belongs only to the admin list.
                    IsVisible = appStateService.CurrentDeviceConnection is not null
                                                    ? !appStateService.CurrentDeviceConnection.IsChargeablePlusMode
							 : false
                };

                groupedItems.Add(smartHomeViewModel);
                title = Translations.Security;
                groupedItems.Add(new GroupedItemViewModel(
                    new ObservableCollection<ListItemViewModel>()
                    {
                        new ListItemViewModel { Type = typeof(ClickCard), Command = SecuritySettingCommand, Header = Translations.SecuritySettings, ImageKey = "Lock" }
                    }, title));

                groupedItems.Add(SupportAndHelpGroup);
                title = Translations.UpgradeHeader;
                GroupedItemViewModel groupedItemViewModelUpgradeClick = new(
                    new ObservableCollection<ListItemViewModel>()
                    {
                        new ListItemViewModel { Type = typeof(Button), Command = UpgradeToComfortModeCommand, Header = Translations.UpgradeToComfortMode, StyleKey = "ChangeButtonStyle"}
                    }, title)
                {
                    // The upgrade button follows the same rule, so it is hidden when there is no
                    // connection or the connection is already in chargeable-plus mode.
                    IsVisible = appStateService.CurrentDeviceConnection is not null
                                                    ? !appStateService.CurrentDeviceConnection.IsChargeablePlusMode
							 : false
                };

                groupedItems.Add(groupedItemViewModelUpgradeClick);
                GroupedItems = new GroupedItemsOverviewViewModel(groupedItems);
            }
            else
            {
                GroupedItems = new GroupedItemsOverviewViewModel(
                    new ObservableCollection<GroupedItemViewModel>()
                    {
                       SupportAndHelpGroup
                    });
            }

            // Runs after either branch, so the version info and the buttons are always the last
            // two groups.
            GroupedItems.GroupedItems.Add(VersionInfoGroup);

            GroupedItems.GroupedItems.Add(ButtonGroup);
        }
		
        /// <summary>
        /// The leading slash makes the admin route an absolute navigation that resets the stack to
        /// the dashboard. Other users get a relative push to FunctionOverviewPage with IsActive set
        /// to true.
        /// </summary>
        private async Task BackAsync()
        {
            if (CurrentUser.Role == UserRole.Administrator)
            {
                await NavigationService.NavigateAsync($"/DashboardMainPage").ConfigureAwait(true);
            }
            else
            {
                var par = new NavigationParameters();
                par.Add("IsActive", true);

                await NavigationService.NavigateAsync($"FunctionOverviewPage", par).ConfigureAwait(true);
            }
        }

		/// <summary>
		/// The migrate flag and the current system id are stored in the shared app state before
		/// navigating, so the upgrade page can read them.
		/// </summary>
		private async Task UpgradeToComfortModeAsync()
		{
			appStateService.Migrate = true;
			appStateService.MigrateSystemId = appStateService.CurrentSystemId;
			await NavigationService.NavigateAsync($"UpgradeToComfortModePage").ConfigureAwait(true);
		}

		/// <summary>
		/// Copies first, then shows a 3000 ms toast with the copied text formatted into the
		/// localized message, using the application's current main page.
		/// </summary>
		private async Task SaveToClipboardAsync(string text)
		{
			await clipboard.SetTextAsync(text).ConfigureAwait(true);
			await Application.Current.MainPage.DisplayToastAsync(string.Format(
				CultureInfo.InvariantCulture, Translations.ClipboardCopied, text), 3000)
				.ConfigureAwait(true);
		}

		private async Task OnSecuritySettingAsync()
		{
			await NavigationService.NavigateAsync($"SecuritySettingPage").ConfigureAwait(true);
		}
		private async Task GoToBackupAsync()
		{
			// IsBusy is set only around the navigation. The reset after it resumes on the
			// captured context.
			IsBusy = true;
			await NavigationService.NavigateAsync("CreateQRCodePage").ConfigureAwait(true);
			IsBusy = false;
		}

		private async Task ShowDeviceFirmwareUpdateCenterAsync()
		{
			await NavigationService.NavigateAsync($"BleUpdateCenterPage").ConfigureAwait(true);
		}

		private async Task OnAboutUsAsync()
		{
			await NavigationService.NavigateAsync($"AboutUsPage").ConfigureAwait(true);
		}

		/// <summary>
		/// The suppression attribute and its placeholder justification do not change runtime
		/// behaviour.
		/// </summary>
		[SuppressMessage("Minor Bug", "S4586:Non-async \"Task\"-returning methods should not return null", Justification = "<Ausstehend>")]
		private async Task OnDisconnectCommandAsync(bool reconnectToDifferentDevice = false)
		{
			// If the user cancels, the dialog yields false and the method returns before any state
			// is changed.
			if (!await this.userInteractionService.DisplayDialogAsync(
					Translations.DisconnectBleConnection,
					Translations.DisconnectConnectionMessage,
					Translations.Disconnect,
					Translations.Cancel).ConfigureAwait(true))
			{
				return;
			}

			try
			{
				// The flag is cleared before cleanup starts, so it stays false even if the cleanup
				// or the navigation then throws.
				BaseServices.appStateService.ConnctToDefaultDevice = false;
				// cleanup connected device, dont store the connected device to the known, cause of diconnect
				await reconnectService.CleanupConnectionAsync().ConfigureAwait(true);
				// navigate back to search for devices, and reconnect on device selection

				if (reconnectToDifferentDevice)
				{
					// The flag tells the search page that this search is a reconnect to another
					// device.
					var nav = new NavigationParameters();
					nav.Add("ReconnectToDifferentDevice", true);
					await NavigationService.NavigateAsync($"SearchDeviceForReconnectPage", nav).ConfigureAwait(true);
					// Returning here keeps the welcome-page navigation below from also running.
					return;//dont handle default case
				}
				// The absolute route replaces the navigation stack, so the user cannot navigate
				// back into the disconnected settings page.
				await this.NavigationService.NavigateAsync($"/BionyxWelcomePage").ConfigureAwait(true);
			}
			catch (Exception ex)
			{
				// Any exception from the cleanup or from either navigation is shown as a logout
				// error instead of propagating out of the command.
				await this.userInteractionService.DisplayErrorAsync(
					Translations.LogOutErrorTitle,
					Translations.LogOutErrorMessage,
					ex).ConfigureAwait(true);
			}
		}

		/// <summary>
		/// Throws for a null appInfo, otherwise returns its combined version and build text
		/// unchanged.
		/// </summary>
		static string GetAppVersionInfo(IApplicationInfo appInfo)
		{
			if (appInfo == null)
			{
				throw new ArgumentNullException(nameof(appInfo));
			}

			return appInfo.AppVersionAndBuildInfoText;
		}

	}
}
