/*
 * Wraps the Prism navigation service so that navigation calls run on the main thread, and checks
 * page names against two block lists and a firmware table before navigating to them. Only the
 * string-name and wizard overloads go through ExecuteNavigationAsync, which runs the backup-code,
 * device-update or reset, and firmware handlers in that order. Navigation stops at the first
 * handler that returns true, and the result then has Success set to false instead of an exception
 * being thrown. The back, root, tab, URI and clear-stack calls skip these checks and go straight
 * to Prism on the main thread. Calls without an animation flag use the configured
 * AnimationDefault.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.FormsServices.Security;
using Microsoft.Extensions.Logging;
using Prism.Common;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.FormsServices.Navigation
{
    public class NavigationServiceExt : INavigationServiceExt
    {
        private readonly INavigationService navigationService;
        private readonly NavigationConfiguration navConfig;
        private readonly IDeviceUpdateService deviceUpdateService;
        private readonly IDeviceResetService deviceResetService;
        private readonly INoBackupKeyManager noBackupKeyManager;
        private readonly ILogger<NavigationServiceExt> logger;

        /// <summary>
        /// Page names that need a backup code first. ExecuteNavigationAsync matches them with
        /// List.Contains, so the name must be exactly equal: "ChooseAccessPointPage" is blocked,
        /// but "/ChooseAccessPointPage" or a name with a query string is not.
        /// </summary>
        private readonly List<string> BackupCodeRequiredNavigationBlacklist = new List<string>
        {
            "ChooseAccessPointPage",
            "AssignedFunctionsPage",
            "DeviceFunctionDetailPage",
            "SmartHomeConnectionsPage",
            "ExternalHttpCallsPage",
            "OwnHttpCallsPage",
            "AddNewPersonPage"
        };

        /// <summary>
        /// The same pages as the backup list except AddNewPersonPage. These are blocked while a
        /// device update is running or required, or while a device reset is required.
        /// </summary>
        private readonly List<string> DeviceUpdateRequiredOrPendingOrResetRequiredNavigationBlacklist = new List<string>
        {
            "ChooseAccessPointPage",
            "AssignedFunctionsPage",
            "DeviceFunctionDetailPage",
            "SmartHomeConnectionsPage",
            "ExternalHttpCallsPage",
            "OwnHttpCallsPage"
        };

        /// <summary>
        /// Maps a page name to the lowest firmware that page needs, compared ordinally. Only Major,
        /// Minor and Build are passed on, so a SmartHomeConnectionsPage entry of 3.0.0 reaches the
        /// handler as (3, 0, 0).
        /// </summary>
        private readonly ImmutableDictionary<string, Version> MinimumRequiredFirmwareVersion = new Dictionary<string, Version>
        {
            { "SmartHomeConnectionsPage", new Version(3, 0, 0) }
        }.ToImmutableDictionary(StringComparer.Ordinal);

        public NavigationServiceExt(
                INavigationService navigationService,
                NavigationConfiguration navConfig,
                IDeviceUpdateService deviceUpdateService,
                IDeviceResetService deviceResetService,
                INoBackupKeyManager noBackupKeyManager,
                ILogger<NavigationServiceExt> logger
            )
        {
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.navConfig = navConfig ?? throw new ArgumentNullException(nameof(navConfig));
            // Read once from the configuration, so this property never changes for the life of the
            // instance.
            AnimateNavigation = navConfig.AnimationDefault;
            this.deviceUpdateService = deviceUpdateService ?? throw new ArgumentNullException(nameof(deviceUpdateService));
            this.deviceResetService = deviceResetService ?? throw new ArgumentNullException(nameof(deviceResetService));
            this.noBackupKeyManager = noBackupKeyManager ?? throw new ArgumentNullException(nameof(noBackupKeyManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool AnimateNavigation { get; }

        /// <summary>
        /// Works out the visible page from Application.Current.MainPage on each read, so it follows
        /// stacks, tabs and modals as Prism resolves them.
        /// </summary>
        public Page CurrentPage => PageUtilities.GetCurrentPage(Application.Current.MainPage);

        public async Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            logger.LogInformation("GoBackToRootAsync(INavigationParameters) called");
            // The navigation runs on the main thread; the returned task completes with its result.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                result = await navigationService.GoBackToRootAsync(parameters).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            logger.LogInformation("GoBackAsync(INavigationParameters) called");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Passes null for the modal flag and uses the configured default animation.
                result = await navigationService.GoBackAsync(parameters, null, navConfig.AnimationDefault).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        public async Task<INavigationResult> GoBackAsync(bool animated, INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            logger.LogInformation("GoBackAsync(bool, INavigationParameters) called");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                result = await navigationService.GoBackAsync(parameters, null, animated).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        public async Task<INavigationResult> GoBackAsync(bool useModalNavigation, bool? animated = null, INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            logger.LogInformation("GoBackAsync(bool, bool, INavigationParameters) called");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // When no animation flag is given, the configured default is used; otherwise the
                // caller's value wins.
                if (!animated.HasValue)
                {
                    result = await navigationService.GoBackAsync(parameters, useModalNavigation, navConfig.AnimationDefault).ConfigureAwait(true);
                }
                else
                {
                    result = await navigationService.GoBackAsync(parameters, useModalNavigation, animated.Value).ConfigureAwait(true);
                }
            }).ConfigureAwait(true);
            return result;
        }

        public async Task<INavigationResult> NavigateAsync(WizardNavigationResult navResult)
        {
            // The exact string "../" counts as a back step and skips every guard. Any other
            // relative back path, such as "../../", goes through ExecuteNavigationAsync like a
            // page name.
            if (navResult.NavigationUrl == "../")
            {
                return await GoBackAsync(navResult.Parameters).ConfigureAwait(true);
            }

            INavigationResult result = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Here the guard checks run inside the main-thread call too, unlike the animated
                // overload below.
                result = await ExecuteNavigationAsync(navResult.NavigationUrl, navResult.Parameters, null, navConfig.AnimationDefault).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        public Task<INavigationResult> NavigateAsync(bool animated, WizardNavigationResult navResult)
        {
            // Not wrapped in a main-thread call: the guards run on the caller's thread and
            // ExecuteNavigationAsync moves only the Prism call to the main thread.
            return ExecuteNavigationAsync(navResult.NavigationUrl, navResult.Parameters, null, animated);
        }

        public async Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // URI navigation goes straight to Prism, so a URI that names a blocked page is not
                // checked.
                result = await navigationService.NavigateAsync(uri, parameters, null, navConfig.AnimationDefault).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        public async Task<INavigationResult> NavigateAsync(bool animated, Uri uri, INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                result = await navigationService.NavigateAsync(uri, parameters, null, animated).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                result = await ExecuteNavigationAsync(name, parameters, null, navConfig.AnimationDefault).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        public Task<INavigationResult> NavigateAsync(bool animated, string name, INavigationParameters parameters = null)
        {
            // Like the animated wizard overload, this relies on ExecuteNavigationAsync alone for
            // main-thread dispatch.
            return ExecuteNavigationAsync(name, parameters, null, animated);
        }

        public async Task<INavigationResult> NavigateAndClearStackAsync(string name, INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The name must form an absolute URI or the Uri constructor throws before any
                // navigation.
                result = await navigationService.NavigateAsync(new Uri(name, UriKind.Absolute), parameters, null, navConfig.AnimationDefault).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        public async Task<INavigationResult> SelectTabAsync(string name, INavigationParameters parameters = null)
        {
            INavigationResult result = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Tab selection skips the block lists and the firmware table.
                result = await navigationService.SelectTabAsync(name, parameters).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }

        private async Task<INavigationResult> ExecuteNavigationAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            // The backup handler runs only for listed names, and it blocks navigation when it
            // returns true.
            if (BackupCodeRequiredNavigationBlacklist.Contains(name)
                && await noBackupKeyManager.HandleBackupCodeNeededToProceedAsync().ConfigureAwait(true))
            {
                return new NavigationResult { Success = false };
            }

            // The || short-circuits, so the reset check runs only when the update handler returns
            // false.
            if (DeviceUpdateRequiredOrPendingOrResetRequiredNavigationBlacklist.Contains(name)
                && (await deviceUpdateService.HandleDeviceUpdatingOrRequiredAsync().ConfigureAwait(true)
                    || await deviceResetService.CheckIfDeviceResetIsRequiredAsync().ConfigureAwait(true)))
            {
                return new NavigationResult { Success = false };
            }

            // The firmware handler runs only for names in the table; when it returns true, the
            // page is not opened.
            if (MinimumRequiredFirmwareVersion.TryGetValue(name, out var requiredVersion)
                && await deviceUpdateService.HandleRequiredFirmwareVersionAsync(requiredVersion.Major, requiredVersion.Minor, requiredVersion.Build).ConfigureAwait(true))
            {
                return new NavigationResult { Success = false };
            }

            // Only navigations that pass all three guards are logged.
            logger.LogInformation($"Navigating from {PageUtilities.GetCurrentPage(Application.Current.MainPage)} to: {name}");

            INavigationResult result = null;
            // The guard checks run on the caller's thread, but the navigation itself runs on the
            // main thread.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                result = await navigationService.NavigateAsync(name, parameters, useModalNavigation, animated).ConfigureAwait(true);
            }).ConfigureAwait(true);
            return result;
        }
    }
}
