/*
 * Runs the page that shows one user's smartphone. It builds two stacks of list items: a centred
 * image with a "connected" label, and a footer with an administration switch plus functions and
 * remove buttons. Each interactive item is wired to a command. On navigation it reads the edited
 * user's id and the signed-in user from the parameters, then loads the cached local system to find
 * the user's role, whether they are the only administrator, and their mobile client. Role changes
 * and smartphone removal write the new role through the token manager, then either reconnect (for
 * the signed-in user) or go back.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views
{
    public class SmartphonePageViewModel : PageViewModel
    {
        private readonly IReconnectService reconnectService;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly ITokenManager tokenManager;
        private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        private readonly ILogger<SmartphonePageViewModel> logger;

        /// <summary>
        /// Reads the provider's ServiceClient on every access rather than caching it, so each load
        /// uses whatever client the provider currently holds.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        /// <summary>
        /// The getter returns the stored flag. The setter also updates the switch and remove items
        /// before storing, so that the last administrator can neither lose the role nor lose the
        /// smartphone from this page.
        /// </summary>
        public bool IsLastAdmin
        {
            get
            {
                return isLastAdmin;
            }

            set
            {
                // Disabled items are dimmed to half opacity and enabled ones restored to full, so
                // the visual state always matches IsEnabled.
                var enabled = !value;
                SwitchItem.IsEnabled = enabled;
                RemoveSmartPhoneItem.IsEnabled = enabled;

                if (enabled)
                {
                    SwitchItem.Opacity = 1;
                    RemoveSmartPhoneItem.Opacity = 1;
                }
                else
                {
                    SwitchItem.Opacity = 0.5;
                    RemoveSmartPhoneItem.Opacity = 0.5;
                }

                SetProperty(ref isLastAdmin, value);
            }
        }

        public Guid UserId
        {
            get;
            set;
        }

        /// <summary>
        /// The setter keeps the footer in step with the role. For an administrator the switch shows
        /// on and the functions button is disabled and dimmed. For any other role, unregistered
        /// included, the switch shows off and functions is enabled.
        /// </summary>
        public UserRole UserRole
        {
            get
            {
                return userRole;
            }

            set
            {
                if (value == UserRole.administrator)
                {
                    SwitchItem.IsToggled = true;
                    FunctionsItem.IsEnabled = false;
                    FunctionsItem.Opacity = 0.5;
                }
                else
                {
                    SwitchItem.IsToggled = false;
                    FunctionsItem.IsEnabled = true;
                    FunctionsItem.Opacity = 1;
                }

                SetProperty(ref userRole, value);
            }
        }

        /// <summary>
        /// Set by CheckIfIsLastAdminAsync. It is non-null only when the user has mobile clients and
        /// is not the last administrator, which is what lets RemoveSmartPhoneAsync run.
        /// </summary>
        public MobileClient MobileClient
        {
            get;
            set;
        }

        public GroupedItemsOverviewViewModel GroupedFooterItems
        {
            get
            {
                return groupedFooterItems;
            }

            set
            {
                SetProperty(ref groupedFooterItems, value);
            }
        }

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get
            {
                return groupedItems;
            }

            set
            {
                SetProperty(ref groupedItems, value);
            }
        }

        public ListItemViewModel SwitchItem
        {
            get
            {
                return switchItem;
            }

            set
            {
                SetProperty(ref switchItem, value);
            }
        }

        public ListItemViewModel FunctionsItem
        {
            get
            {
                return functionsItem;
            }

            set
            {
                SetProperty(ref functionsItem, value);
            }
        }

        public ListItemViewModel RemoveSmartPhoneItem
        {
            get
            {
                return removeSmartPhoneItem;
            }

            set
            {
                SetProperty(ref removeSmartPhoneItem, value);
            }
        }

        public ICommand BackCommand
        {
            get;
        }

        public ICommand ToggleAdministrationCommand
        {
            get;
        }

        public ICommand FunctionCommand
        {
            get;
        }

        public ICommand RemoveSmartPhoneCommand
        {
            get;
        }

        /// <summary>
        /// Starts true so nothing counts as removable or demotable until CheckIfIsLastAdminAsync
        /// has computed the real value.
        /// </summary>
        private bool isLastAdmin = true;

        /// <summary>
        /// The signed-in user received through the "CurrentUser" navigation parameter. It is
        /// compared with UserId to decide whether a change affects the running session.
        /// </summary>
        private UserDTO currentUser;

        private UserRole userRole;

        private GroupedItemsOverviewViewModel groupedItems;
        private GroupedItemsOverviewViewModel groupedFooterItems;
        private ListItemViewModel switchItem;
        private ListItemViewModel functionsItem;
        private ListItemViewModel removeSmartPhoneItem;

        public SmartphonePageViewModel(
            IBaseServices baseServices,
            IReconnectService reconnectService,
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
            ITokenManager tokenManager,
            IKnownConnectedDevicesService knownConnectedDevicesClient,
            ILogger<SmartphonePageViewModel> logger)
            : base(baseServices)
        {
            this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.tokenManager = tokenManager ?? throw new ArgumentNullException(nameof(tokenManager));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The commands are created before GenerateGroupItems runs, because the list items
            // capture these command instances when they are built.
            BackCommand = this.CreateCommand(BackAsync);
            ToggleAdministrationCommand = this.CreateCommand(ToggleAdministrationCommandAsync);
            FunctionCommand = this.CreateCommand(FunctionCommandAsync);
            RemoveSmartPhoneCommand = this.CreateCommand(RemoveSmartPhoneAsync);

            GenerateGroupItems();
        }

        /// <summary>
        /// Creates the three interactive items, all disabled at first. It also assembles the upper
        /// display stack and the lower footer stack. The footer stacks reuse the same item
        /// instances that the IsLastAdmin and UserRole setters change later.
        /// </summary>
        private void GenerateGroupItems()
        {
            SwitchItem = new ListItemViewModel
            {
                Type = typeof(SwitchCard),
                Command = ToggleAdministrationCommand,
                Header = Translations.ManagePersonsDevices,
                StyleKey = "MediumTextStyle",
                IsToggled = false,
                IsEnabled = false
            };

            FunctionsItem = new ListItemViewModel()
            {
                Type = typeof(Button),
                Command = FunctionCommand,
                Header = Translations.Functions,
                StyleKey = "PrimaryButtonStyle",
                IsEnabled = false,
            };

            RemoveSmartPhoneItem = new ListItemViewModel()
            {
                Type = typeof(Button),
                Command = RemoveSmartPhoneCommand,
                Header = Translations.RemoveSmartphone,
                StyleKey = "DeleteButtonBaseStyle",
                IsEnabled = false,
            };

            // The upper stack is display only: a large smartphone image, then a horizontal row
            // with a green connect icon and the "Connected" label.
            var upperStackItems = new ObservableCollection<GroupedItemViewModel>();

            upperStackItems.Add(
                new GroupedItemViewModel(
                    new ObservableCollection<ListItemViewModel> {
                        new ListItemViewModel { Type = typeof(Image), ImageKey = "SmartphoneImageLarge", HeightRequest = 180, WidthRequest = 180 },
                    }, null)
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                });

            upperStackItems.Add(
                new GroupedItemViewModel(
                    new ObservableCollection<ListItemViewModel> {
                        new ListItemViewModel { Type = typeof(Image), ImageKey = "ConnectIconLightGreen", HeightRequest = 24, WidthRequest = 24 },
                        new ListItemViewModel() { Type = typeof(Label), Header = Translations.Connected, StyleKey = "MediumTextStyle" },
                    }, null)
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Horizontal,
                });

            GroupedItems = new GroupedItemsOverviewViewModel(upperStackItems);

            // The switch sits in its own group, and the functions and remove buttons share a
            // second group. Both groups use EndAndExpand so they are pushed toward the bottom.
            var lowerStackItems = new ObservableCollection<GroupedItemViewModel>();

            lowerStackItems.Add(
                new GroupedItemViewModel(
                    new ObservableCollection<ListItemViewModel> {
                        SwitchItem,
                    }, null)
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                });

            lowerStackItems.Add(
                new GroupedItemViewModel(
                    new ObservableCollection<ListItemViewModel> {
                        FunctionsItem,
                        RemoveSmartPhoneItem,
                    }, null)
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                });

            GroupedFooterItems = new GroupedItemsOverviewViewModel(lowerStackItems);
        }

        private async Task BackAsync()
        {
            // Passes UserDetailsChanged as true so the details page is told its data may have
            // changed, along with the user to show.
            var navigationParameters = new NavigationParameters()
            {
                { "SelectedUserId", UserId },
                { "UserDetailsChanged", true },
            };

            await NavigationService.NavigateAsync("UserDetailPage", navigationParameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Toggles the edited user between administrator and user. Unregistered users and the last
        /// administrator are left unchanged, and the busy flag is cleared before returning.
        /// </summary>
        private async Task ToggleAdministrationCommandAsync()
        {
            IsBusy = true;

            if (UserRole == UserRole.unregistered || IsLastAdmin)
            {
                IsBusy = false;
                return;
            }

            // The role is flipped locally first, through the setter, so the switch and functions
            // button update. Only then is the new role sent to the token manager.
            if (UserRole == UserRole.administrator)
            {
                UserRole = UserRole.user;
            }
            else
            {
                UserRole = UserRole.administrator;
            }

            await tokenManager.UpdateUserAsync(UserId, UserRole, default).ConfigureAwait(true);
            // If the edited user is the signed-in user, their session must be rebuilt after the
            // role change.
            await ReconnectIfCurrentUserChangedAsync().ConfigureAwait(true);

            IsBusy = false;
        }

        private async Task FunctionCommandAsync()
        {
            // IsSmartphoneAssignment tells the functions page it is assigning functions for this
            // smartphone user. Returning from that page carries no CurrentUser, which is why the
            // stored signed-in user is kept.
            var navigationParameters = new NavigationParameters
            {
                { "SelectedUserId", UserId },
                { "IsSmartphoneAssignment", true },
            };

            await NavigationService.NavigateAsync("AssignedFunctionsPage", navigationParameters).ConfigureAwait(true);
        }

        private async Task RemoveSmartPhoneAsync()
        {
            // Without a mobile client there is nothing to remove. This also covers the last
            // administrator, because MobileClient is null in that case.
            if (MobileClient == null)
            {
                return;
            }

            IsBusy = true;

            // Removing the smartphone is done by setting the user's role to unregistered.
            await tokenManager.UpdateUserAsync(UserId, UserRole.unregistered, default).ConfigureAwait(true);

            // When the removed user is the signed-in one, the reconnect flow has already navigated
            // away. Otherwise the page returns to the user details.
            if (!await ReconnectIfCurrentUserChangedAsync().ConfigureAwait(true))
            {
                await BackAsync().ConfigureAwait(true);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Returns true only when the edited user is the signed-in user. In that case it cleans up
        /// the connection and navigates to the reconnect search. Returns false without any side
        /// effects for any other user.
        /// </summary>
        private async Task<bool> ReconnectIfCurrentUserChangedAsync()
        {
            if (UserId == currentUser.UserId)
            {
                // The default device is read before the connection is cleaned up, and its id is
                // passed as a one-element list under "DeviceIds".
                var defaultDevice = knownConnectedDevicesClient.GetDefaultDevice();

                await reconnectService.CleanupConnectionAsync().ConfigureAwait(true);

                var navigationParameters = new NavigationParameters
                {
                    { "DeviceIds", new List<string> { defaultDevice.Id } },
                };

                await NavigationService.NavigateAsync("SearchDeviceForReconnectPage", navigationParameters).ConfigureAwait(true);

                return true;
            }

            return false;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The navigation work lives in a separate awaitable method, so it can also be awaited
            // directly.
            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        public async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            // The busy indicator is started with a delay argument of 1000. It is turned off in the
            // finally block, so it clears on both success and failure.
            ActivateBusyDelayed(1000);
            try
            {
                // A missing or differently typed "SelectedUserId" leaves the previous UserId in
                // place.
                if (parameters?.TryGetValue("SelectedUserId", out Guid userId) == true)
                {
                    UserId = userId;
                }

                // Coming back from the functions page brings no CurrentUser, so the signed-in
                // user passed before is kept.
                if (parameters?.TryGetValue("CurrentUser", out UserDTO signedInUser) == true)
                {
                    currentUser = signedInUser;
                }

                await CheckIfIsLastAdminAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // Failures while loading are logged at debug level and swallowed, so the page
                // stays open showing its previous state.
                logger.LogDebug(e, "Navigate to SmartphonePage failed.");
            }
            finally
            {
                DeactivateBusyDelayed(0);
            }
        }

        /// <summary>
        /// Loads the cached local system and derives IsLastAdmin, UserRole and MobileClient for the
        /// edited user, in that order.
        /// </summary>
        private async Task CheckIfIsLastAdminAsync()
        {
            var localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);

            var admins = localModeSystem.Users.Where(u => u.Role == UserRole.administrator).ToList(); ;

            // Worked example: users A (administrator) and B (user). With UserId = A there is one
            // admin whose id matches, so IsLastAdmin is true. With UserId = B the ids differ, so
            // it is false. With two administrators it is false for both.
            IsLastAdmin = admins.Count == 1 && admins[0].Id == UserId;

            // This local shadows the field: it is the edited user's cached record, not the
            // signed-in user. SingleOrDefault yields null when no cached user has this id.
            var currentUser = localModeSystem.Users.SingleOrDefault(u => u.Id == UserId);

            // A user missing from the cache is treated as unregistered, so the switch shows off
            // and toggling does nothing.
            UserRole = currentUser?.Role ?? UserRole.unregistered;

            // A mobile client is recorded only when the user exists, has at least one client, and
            // is not the last administrator. In every other case MobileClient is cleared.
            if (currentUser != null && currentUser.MobileClients != null && currentUser.MobileClients.Any() && !IsLastAdmin)
            {
                MobileClient = currentUser.MobileClients.Single();
            }
            else
            {
                MobileClient = null;
            }
        }
    }
}
