/*
 * View model for the wizard step that sets a user's rights: Bluetooth opening, devices and
 * persons, and a display-only remote opening card. On navigation it reads ExistingUser and
 * SelectedUserId from the parameters, falling back to the wizard's remembered mode. It then checks
 * whether the current system contains a GW2 gateway and only afterwards builds the switch cards,
 * because a gateway forces Bluetooth on and locks that switch. Enabling devices and persons also
 * forces and locks the Bluetooth switch. Going forward, an existing user gets a role computed by
 * the wizard, saved through the new user service, before the app moves to InvitationCodeLMPage. A
 * new user's switch states are passed on to AddUserPage.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.SetRights
{
    public class SetRightsPageViewModel : WizardStepPageViewModel
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        private GroupedItemsOverviewViewModel groupedItems;
        private bool existingUser;
        private bool allowBluetoothOpening;
        private bool gatewaySystem;
        private bool allowDevicesPersons;
        private Guid userId;
        private readonly INewUserWizard newUserWizard;
        private readonly IServiceClientProvider<INewUserService> newUserServiceProvider;
        /// <summary>
        /// Kept as a field so the Bluetooth and devices setters can change this card's toggle and
        /// enabled state after it is built; null until GenerateGroupItems runs.
        /// </summary>
        private ListItemViewModel bluetoothOpening;

        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        private bool AllowBluetoothOpening
        {
            get => this.allowBluetoothOpening;
            set
            {
                // The three dependent notifications are raised on every set, even when the value
                // is unchanged, and the value is pushed into the Bluetooth card so the switch and
                // the flag stay in step.
                this.SetProperty(ref this.allowBluetoothOpening, value);
                this.RaisePropertyChanged(nameof(this.OnlyFingerOpeningInfo));
                this.RaisePropertyChanged(nameof(this.SmartphoneImage));
                this.RaisePropertyChanged(nameof(this.DeviceUserImage));

                if (this.bluetoothOpening != null)
                {
                    this.bluetoothOpening.IsToggled = value;
                }
            }
        }

        private bool AllowDevicesPersons
        {
            get => this.allowDevicesPersons;
            set
            {
                this.SetProperty(ref this.allowDevicesPersons, value);
                this.RaisePropertyChanged(nameof(this.OnlyFingerOpeningInfo));
                this.RaisePropertyChanged(nameof(this.SmartphoneImage));
                this.RaisePropertyChanged(nameof(this.DeviceUserImage));
            }
        }

        public bool ExistingUser
        {
            get => this.existingUser;
            set
            {
                this.SetProperty(ref this.existingUser, value);
                this.RaisePropertyChanged(nameof(this.NewUser));
                // Needed because OnNavigatedTo writes the backing field directly before assigning
                // this property, so SetProperty sees no change and would raise nothing.
                this.RaisePropertyChanged(nameof(this.ExistingUser));
                this.RaisePropertyChanged(nameof(this.OnlyFingerOpeningInfo));
            }
        }

        public ImageSource SmartphoneImage
        {
            get
            {
                if (this.AllowBluetoothOpening)
                {
                    // The TryGetValue result is ignored; if the resource key is missing, image is
                    // null and the property returns null.
                    _ = Application.Current.Resources.TryGetValue("SmartphoneImageCenter", out var image);
                    return (ImageSource)image;
                }
                else
                {
                    _ = Application.Current.Resources.TryGetValue("SmartphoneGrey", out var image);
                    return (ImageSource)image;
                }
            }
        }

        public ImageSource DeviceUserImage
        {
            get
            {
                if (this.AllowDevicesPersons)
                {
                    _ = Application.Current.Resources.TryGetValue("DeviceUser", out var image);
                    return (ImageSource)image;
                }
                else
                {
                    _ = Application.Current.Resources.TryGetValue("DeviceUserGrey", out var image);
                    return (ImageSource)image;
                }
            }
        }

        public bool NewUser => !this.ExistingUser;

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get => this.groupedItems;
            set => this.SetProperty(ref this.groupedItems, value);
        }
        public bool OnlyFingerOpeningInfo
        {
            get
            {
                // True only for a new user with both switches off, that is, finger-only access.
                return (!this.AllowBluetoothOpening) && (!this.AllowDevicesPersons) && this.NewUser;
            }
        }

        private INewUserService NewUserService => this.newUserServiceProvider.ServiceClient;

        public SetRightsPageViewModel(IBaseServices baseServices
                                    , INewUserWizard newUserWizard
                                    , IServiceClientProvider<INewUserService> newUserServiceProvider
                                    , IServiceClientProvider<IDeviceServiceClient> deviceClientProvider) : base(baseServices)
        {
            this.newUserWizard = newUserWizard ?? throw new ArgumentNullException(nameof(newUserWizard));
            this.newUserServiceProvider = newUserServiceProvider ?? throw new ArgumentNullException(nameof(newUserServiceProvider));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
        }

        private void OnAllowDevicesPersons(object obj)
        {
            // The command parameter must be a bool; any other value makes the cast throw.
            var checkedState = (bool)obj;
            this.AllowDevicesPersons = checkedState;
            // Turning devices and persons on forces Bluetooth on and locks its switch; turning it
            // off only unlocks the switch and leaves Bluetooth on.
            if (checkedState == true)
            {
                this.bluetoothOpening.IsToggled = true;
                this.bluetoothOpening.IsEnabled = false;
            }
            else
            {
                this.bluetoothOpening.IsEnabled = true;
            }
        }

        private void GenerateGroupItems()
        {
            // Relies on gatewaySystem already being set; OnNavigatedTo awaits the gateway check
            // before calling this.
            if (this.gatewaySystem)
            {
                this.AllowBluetoothOpening = true;
            }

            // A new card is built on every navigation to the page, replacing the one the setters
            // update.
            this.bluetoothOpening = new ListItemViewModel()
            {
                Type = typeof(Controls.Cards.SwitchCard),
                Command = this.CreateCommand<object>((obj) => { this.AllowBluetoothOpening = (bool)obj; }),
                Header = Translations.AllowBTOpening,
                StyleKey = "MediumTextStyle",
                IsToggled = this.AllowBluetoothOpening,
                IsEnabled = !this.gatewaySystem
            };

            var devicesPerson = new ListItemViewModel()
            {
                Type = typeof(Controls.Cards.SwitchCard),
                Command = this.CreateCommand<object>(OnAllowDevicesPersons),
                Header = Translations.AllowDevicesPersons,
                StyleKey = "MediumTextStyle",
                IsToggled = this.AllowDevicesPersons
            };

            // Has no command, so this card only displays the option.
            var remoteOpening = new ListItemViewModel()
            {
                Type = typeof(Controls.Cards.PlusCard),
                Header = Translations.AllowRemoteOpening
            };

            GroupedItemViewModel rightData;
            // Existing users see only the devices and persons switch, since OnNavigatedTo already
            // forces Bluetooth on for them.
            if (this.NewUser)
            {
                rightData = new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>()
                {
                    this.bluetoothOpening,
                    remoteOpening,
                    devicesPerson,
                });
            }
            else
                rightData = new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>()
                {
                    devicesPerson
                });
            this.GroupedItems = new GroupedItemsOverviewViewModel(new ObservableCollection<GroupedItemViewModel>()
            {
                    rightData,
            });
        }

        // handle right button click while navigating to next wizard step
        internal override async Task GoForwardAsync(object payload)
        {
            if (this.existingUser)
            {
                var navParams = new NavigationParameters
                {
                    { "SelectedUserId", userId }
                };
                // The wizard maps the two switch states to a single role, which is saved before
                // leaving the page so the invitation page sees the updated user.
                var userRole = this.newUserWizard.UserRightsToUserRole(this.allowBluetoothOpening, this.allowDevicesPersons);
                await this.NewUserService.UpdateUserPermissionsAsync(userId, new UserSystemPermissionDTO()
                {
                    UserRole = userRole
                }).ConfigureAwait(true);

                await this.NavigationService.NavigateAsync("InvitationCodeLMPage", navParams).ConfigureAwait(true);
            }
            else
            {
                // In this branch existingUser is always false, so AddUserPage is told this is a
                // new user.
                var navParams = new NavigationParameters
                {
                    { "AllowDevicesPersons", this.AllowDevicesPersons },
                    { "AllowBluetoothOpening", this.AllowBluetoothOpening },
                    { "ExistingUser", this.existingUser },
                };

                // navigate to AddUserPage with parameters and await completion
                await this.NavigationService.NavigateAsync("AddUserPage", navParams).ConfigureAwait(true);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The out argument writes straight into the backing field; when the key is absent, the
            // else branch restores the mode remembered by the wizard.
            if (parameters != null && parameters.TryGetValue("ExistingUser", out this.existingUser))
            {
                this.ExistingUser = this.existingUser;
                // Stored in the wizard so a later navigation back without parameters keeps the
                // same mode.
                this.newUserWizard.InviteExistingUser = this.existingUser;
                this.userId = parameters.GetValue<Guid>("SelectedUserId");
            }
            else // set ExistingUser property only if parameter is set otherwise keep old value
            {
                this.ExistingUser = this.newUserWizard.InviteExistingUser;
            }

            if (this.ExistingUser)
            {
                // Existing users always keep Bluetooth opening on.
                this.AllowBluetoothOpening = true;
            }

            // Awaited before the cards are built so the gateway flag is known when the Bluetooth
            // switch's state and lock are set.
            await CheckForGatewaySystemAsync().ConfigureAwait(true);

            //generate groupItems
            this.GenerateGroupItems();
        }

        // check if current selected system contains a gateway
        private async Task CheckForGatewaySystemAsync()
        {
            try
            {
                var deviceOverview = await this.DeviceClient.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true);
                if (deviceOverview != null)
                {
                    // True if any device has type GW2; a null overview leaves the previous value
                    // in place.
                    this.gatewaySystem = deviceOverview.FirstOrDefault(d => d.DeviceType == DeviceTypeEnum.GW2) != null;
                }
            }
            catch (Exception)
            {
                // Any failure of the device call counts as no gateway, so the Bluetooth switch
                // stays editable.
                this.gatewaySystem = false;
            }
        }
    }
}
