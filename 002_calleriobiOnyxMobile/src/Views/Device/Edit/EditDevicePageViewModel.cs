/*
 * Backs a page for editing one device: renaming it and, for devices that are not controllers,
 * putting it in an existing access point or naming a new one. OnNavigatedTo reads the device
 * details and any earlier choices from navigation parameters. It then calls LoadDevicesAsync,
 * which fetches the access points, checks them one by one for the device, and builds a selectable
 * card for each. Property setters route through On...Changed methods that copy values into the
 * ListItemViewModel cards the page binds to, and PropertyChanged handlers on those cards copy
 * typed text back. SaveAsync checks that names are unique, sends one combined request, invalidates
 * client caches and navigates back, while SelectIconAsync sends out the same parameter keys that
 * OnNavigatedTo reads.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Shared.Device;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using callerio.biOnyx.Mobile.Controls.Customs;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Common.ViewModels;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Converters;
using System.Linq;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;

namespace callerio.biOnyx.Mobile.Views.Device.Edit
{
    /// <summary>
    /// Bindable state lives both in this class's properties and in the card view models inside
    /// GroupedItems; the setters below keep the two in step.
    /// </summary>
    public class EditDevicePageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<EditDevicePageViewModel> logger;

        /// <summary>
        /// The access point the user has picked, or null for a controller.
        /// </summary>
        private SelectableAccesssPointViewModel selectedAccessPoint;
        private List<SelectableAccesssPointViewModel> accessPoints;
        private bool isController;
        /// <summary>
        /// Combined with isController to compute IsFingerprintItemsVisible; OnNavigatedTo only ever
        /// sets it to true.
        /// </summary>
        private bool deviceUpdateRequired;
        private bool isFingerprintItemsVisible;

        /// <summary>
        /// deviceId is the target of the update request and is also handed back on every back
        /// navigation.
        /// </summary>
        private string deviceId;
        /// <summary>
        /// Compared with DeviceName in SaveAsync to decide whether a rename goes into the request.
        /// </summary>
        private string originalDeviceName;
        private string deviceName;
        /// <summary>
        /// A non-empty value makes SaveAsync request a new access point with this name instead of a
        /// move; it is mirrored into CustomItem.Header.
        /// </summary>
        private string accessPointName;

        private AccessPointTypeEnum accessPointType;

        private GroupedItemsOverviewViewModel groupedItems;
        private GroupedItemViewModel accessPointsGroup;
        private GroupedItemViewModel customItemGroup;

        private ListItemViewModel deviceItem;
        private ListItemViewModel customItem;

        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");
        public string DeviceName { get => deviceName; set => OnDeviceNameChanged(value); }
        public bool IsController { get => isController; set => OnIsControllerChanged(value); }
        public bool DeviceUpdateRequired { get => deviceUpdateRequired; set => OnDeviceUpdateRequiredChanged(value); }
        /// <summary>
        /// IsUpdating and IsRefreshing are plain auto-properties, so the code that changes them
        /// raises PropertyChanged by hand.
        /// </summary>
        public bool IsUpdating { get; set; }
        public bool IsRefreshing { get; set; }
        public bool IsValidName => DisplayNameValidator.IsValid(DeviceName);
        public string AccessPointName { get => accessPointName; set => OnAccessPointNameChanged(value); }
        /// <summary>
        /// Id of the access point that held the device when the page loaded, or the value passed
        /// back from the icon page; a move is only requested when the selection differs from it.
        /// </summary>
        public int IntialSelectedAccessPointId { get; set; }
        public AccessPointTypeEnum AccessPointType { get => accessPointType; set => OnAccessPointTypeChanged(value); }
        public DeviceDetailsDTO DeviceDetails { get; set; }
        public List<SelectableAccesssPointViewModel> AccessPoints { get => accessPoints; set => OnAccessPointsChanged(value); }
        public SelectableAccesssPointViewModel SelectedAccessPoint { get => selectedAccessPoint; set => OnSelectedAccessPointChanged(value); }
        public bool IsFingerprintItemsVisible { get => isFingerprintItemsVisible; set => OnIsFingerprintItemsVisibleChanged(value); }
        public GroupedItemsOverviewViewModel GroupedItems { get => groupedItems; set => SetProperty(ref groupedItems, value); }
        public GroupedItemViewModel AccessPointsGroup { get => accessPointsGroup; set => SetProperty(ref accessPointsGroup, value); }
        public GroupedItemViewModel CustomItemGroup { get => customItemGroup; set => SetProperty(ref customItemGroup, value); }
        public ListItemViewModel DeviceItem { get => deviceItem; set => SetProperty(ref deviceItem, value); }
        public ListItemViewModel CustomItem { get => customItem; set => SetProperty(ref customItem, value); }

        public ICommand BackCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand SelectIconCommand { get; }
        public ICommand IsSelectedCommand { get; }

        public EditDevicePageViewModel(IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider, IUserInteractionService userInteractionService, IBaseServices baseServices, ILogger<EditDevicePageViewModel> logger) : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            BackCommand = this.CreateCommand(OnNavigatingBackAsync);
            // CanSave is re-evaluated whenever IsValidName is raised, which OnDeviceNameChanged
            // does after every real name change.
            SaveCommand = this.CreateCommand(SaveAsync, CanSave).ObservesProperty(() => IsValidName);
            SelectIconCommand = this.CreateCommand(SelectIconAsync);
            IsSelectedCommand = this.CreateCommand<SelectableAccesssPointViewModel>(SelectedItem);
            RefreshCommand = this.CreateCommand(LoadDevicesAsync);

            // The cards must exist before IsController is set, because that setter ends in
            // OnIsFingerprintItemsVisibleChanged, which writes to AccessPointsGroup and
            // CustomItemGroup. Example: the field starts false, setting true gives visibility
            // false, so both access point groups stay hidden until OnNavigatedTo learns the real
            // device type.
            GenerateGroupItems();
            IsController = true;
        }

        #region Initializer
        /// <summary>
        /// Builds three groups in display order: the device name field, the access point cards
        /// (empty until LoadDevicesAsync runs), and the card for a custom access point name.
        /// </summary>
        private void GenerateGroupItems()
        {
            var items = new ListItemViewModel()
            {
                Type = typeof(CustomMaterialTextField),
                Placeholder = Translations.DeviceName,
                Header = DeviceName,
                InputType = "Text",
                StyleKey = "ValidationMaterialEntryStyle"
            };

            DeviceItem = items;

            // Text typed into the field arrives as a Header change, which DeviceNameChange copies
            // into DeviceName.
            DeviceItem.PropertyChanged += DeviceNameChange;

            var tmp = Translations.AccessPoints;

            AccessPointsGroup = new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>(), tmp);

            var item2 = new ListItemViewModel()
            {
                Type = typeof(CustomAccessPointCard),
                Header = AccessPointName,
                Placeholder = Translations.AssignAccessPointHint,
                Command = SelectIconCommand,
                IsImageFromAssets = true
            };
            CustomItem = item2;
            // A name returned to this card arrives as a Header change, which AccessPointNameChange
            // copies into AccessPointName.
            CustomItem.PropertyChanged += AccessPointNameChange;
            
            tmp = Translations.AssignCustomName;
            CustomItemGroup = new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>() { item2 }, tmp);

            ObservableCollection<GroupedItemViewModel> list = new ObservableCollection<GroupedItemViewModel>();
            tmp = Translations.DeviceName;
            var group = new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>() { items }, tmp);

            list.Add(group);
            list.Add(AccessPointsGroup);
            list.Add(CustomItemGroup);
            GroupedItems = new GroupedItemsOverviewViewModel(list);
        }

        /// <summary>
        /// Cards are rebuilt from AccessPoints in the same order, because SyncSelectedItem maps a
        /// list index straight to a card index. Clearing first keeps a refresh from duplicating
        /// cards. Each card carries its SelectableAccesssPointViewModel as CommandParameter, which
        /// SelectedItem receives. IsSelected is copied only when the card is built, so later
        /// selection changes must go through SyncSelectedItem.
        /// </summary>
        private void UpdateAccessPoints()
        {
            AccessPointsGroup.ListItems.Clear();
            AccessPoints.Select(a =>
            {
                return new ListItemViewModel()
                {
                    Type = typeof(SelectionCard),
                    Header = a.AccessPoint.Name,
                    Command = IsSelectedCommand,
                    CommandParameter = a,
                    ImageKey = new AccessPointTypeToImageConverter().Convert(a.AccessPoint.AccessPointType, typeof(ImageSource), null, System.Globalization.CultureInfo.CurrentCulture) as string,
                    IsImageFromAssets = true,
                    IsSelected = a.IsSelected
                };
            }).ForEach(AccessPointsGroup.ListItems.Add);
        }
        #endregion Initializer

        private void DeviceNameChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Header changes are copied; other card properties such as IsSelected are
            // ignored.
            if (e.PropertyName == "Header")
            {
                // If setting DeviceItem.Header in OnDeviceNameChanged raises this event again,
                // DeviceName receives the same value, SetProperty reports no change, and the round
                // trip stops.
                DeviceName = (sender as ListItemViewModel).Header;
            }
        }

        private void AccessPointNameChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Header")
            {
                AccessPointName = (sender as ListItemViewModel).Header;
            }
        }

        private void SelectedItem(SelectableAccesssPointViewModel selected)
        {
            // SelectedAccessPoint is null after loading when no access point contains the
            // device; then any card can be selected. Tapping the card that is already selected
            // does nothing, so tapping it cannot deselect it.
            if (selected.AccessPoint.Id == SelectedAccessPoint?.AccessPoint.Id)
            {
                return;
            }
            // Clearing every flag first keeps at most one access point selected, so the toggle
            // below always gives true. Example: A selected, user taps B, A and B become false, B
            // toggles to true, and SyncSelectedItem marks B's card.
            AccessPoints.ForEach(a =>
            {
                a.IsSelected = false;
            });
            SelectedAccessPoint = selected;
            selected.IsSelected = !selected.IsSelected;
            SyncSelectedItem();
        }

        private bool CanSave()
        {
            return IsValidName;
        }

        /// <summary>
        /// Collects a rename, a move or a new access point, or none of these, into one
        /// UpdateDeviceAndAccessPointRequest and sends it in a single call. Every exit path resets
        /// IsBusy before it shows a dialog or navigates.
        /// </summary>
        private async Task SaveAsync()
        {
            IsBusy = true;
            try
            {
                UpdateDeviceDTO updateDevice = null;
                //check if devicename is already used
                if (DeviceName != originalDeviceName)
                {
                    // Only a changed name is checked; keeping the original name skips this call
                    // and leaves UpdateDevice null.
                    var deviceNameExists = await DeviceClient.DeviceNameExistsAsync(DeviceName).ConfigureAwait(true);
                    if (deviceNameExists)
                    {
                        IsBusy = false;
                        await userInteractionService.DisplayDialogAsync(Translations.DeviceNameAlreadyExistsTitle, string.Format(Translations.DeviceNameAlreadyExistsText, DeviceName), Translations.Ok).ConfigureAwait(true);
                        return;
                    }
                    updateDevice = new UpdateDeviceDTO
                    {
                        Name = DeviceName,
                        Id = deviceId
                    };
                }
                UpdateDeviceAndAccessPointRequest updateDeviceAndAccessPointRequest = new UpdateDeviceAndAccessPointRequest();
                if (updateDevice != null)
                {
                    updateDeviceAndAccessPointRequest.UpdateDevice = updateDevice;
                    // The cached overview and the details for this device are dropped before
                    // sending, so the next read fetches fresh data.
                    DeviceClient.InvalidateOverviewCache();
                    DeviceClient.InvalidateDetailsCacheForDevices(new[] { deviceId });
                }

                // Controllers have no access point, so access point changes are only collected for
                // other devices.
                if (!IsController)
                {
                    await AccesspointChangesAsync(updateDeviceAndAccessPointRequest).ConfigureAwait(true);

                    // The access point overview cache is dropped only when the request changes
                    // membership or adds an access point.
                    if (updateDeviceAndAccessPointRequest.MoveDeviceToAccessPoint != null || updateDeviceAndAccessPointRequest.CreateAccessPoint != null)
                    {
                        AccessPointClient.InvalidateOverviewCache();
                    }
                }

                // Sent even when every part of the request is null, for example an unchanged name
                // on a controller.
                await DeviceClient.UpdateDeviceAndAccessPointAsync(deviceId, updateDeviceAndAccessPointRequest).ConfigureAwait(true);

                IsBusy = false;

                await OnNavigatingBackAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                IsBusy = false;
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception e)
            {
                IsBusy = false;
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Fills at most one of CreateAccessPoint and MoveDeviceToAccessPoint, and a typed custom
        /// name takes precedence over a card selection. An early return leaves the access point
        /// part of the request unset; the caller goes on with whatever else the request holds.
        /// </summary>
        private async Task AccesspointChangesAsync(UpdateDeviceAndAccessPointRequest updateDeviceAndAccessPointRequest)
        {
            //create new accesspoint
            if (!string.IsNullOrEmpty(AccessPointName))
            {
                // An existing name shows a dialog and adds nothing to the request.
                var accessPointExists = await AccessPointClient.AccessPointExistsAsync(AccessPointName).ConfigureAwait(true);
                if (accessPointExists)
                {
                    await userInteractionService.DisplayDialogAsync(Translations.AccessPointAlreadyExistsTitle, string.Format(Translations.AccessPointAlreadyExistsText, AccessPointName), Translations.Ok).ConfigureAwait(true);
                    return;
                }
                AccessPointCreationAndConfigurationDTO accessPointCreationAndConfigurationDTO = new AccessPointCreationAndConfigurationDTO
                {
                    Name = AccessPointName,
                    AccessPointType = AccessPointType,
                    IdentificationDeviceIds = new List<string>() { DeviceDetails.Id },
                    FunctionIds = new List<int>()
                };
                updateDeviceAndAccessPointRequest.CreateAccessPoint = accessPointCreationAndConfigurationDTO;
            }
            else
                //move device to different accesspoint
                if (SelectedAccessPoint != null && SelectedAccessPoint.AccessPoint.Id != IntialSelectedAccessPointId)
            {
                var accessPointDetails = await AccessPointClient.GetDevicesForAccessPointAsync(SelectedAccessPoint.AccessPoint.Id).ConfigureAwait(true);

                // The first confirmation appears only when the target access point already lists
                // identification devices, and the second appears every time; declining either
                // leaves the move out.
                if (accessPointDetails.IdentificationDevices.Any())
                {
                    bool move = await userInteractionService.DisplayDialogAsync(Translations.MoveFingerscannerTitle, Translations.MoveFingerscannerText, Translations.Move, Translations.Cancel).ConfigureAwait(true);
                    if (!move)
                    {
                        return;
                    }
                }

                bool delete = await userInteractionService.DisplayDialogAsync(Translations.DeleteAccessPoint, Translations.DeleteAccessPointConfirmationText, Translations.Delete, Translations.Cancel).ConfigureAwait(true);
                if (!delete)
                {
                    return;
                }

                MoveDeviceToAccessPointDTO moveDeviceToAccessPoint = new MoveDeviceToAccessPointDTO()
                {
                    DeviceId = DeviceDetails.Id,
                    AccessPointId = SelectedAccessPoint.AccessPoint.Id,
                    DeviceCategoryForAssignment = DeviceCategoryEnum.Fingerprint
                };
                updateDeviceAndAccessPointRequest.MoveDeviceToAccessPoint = moveDeviceToAccessPoint;
            }
        }


        /// <summary>
        /// Sends the current state to the icon page. OnNavigatedTo reads the same keys, and
        /// DeviceName survives the trip because it is not overwritten when already set.
        /// IntialSelectedAccessPointId is sent rather than the current selection, so the comparison
        /// in AccesspointChangesAsync still uses the loaded value.
        /// </summary>
        private async Task SelectIconAsync()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("BackNavigationPath", "EditDevicePage");
            navigationParameters.Add("DeviceDetails", DeviceDetails);
            navigationParameters.Add("SelectedAccessPointId", IntialSelectedAccessPointId);
            navigationParameters.Add("SelectedAccessPointName", AccessPointName);
            navigationParameters.Add("SelectedType", AccessPointType);
            await NavigationService.NavigateAsync("SelectIconPage", navigationParameters).ConfigureAwait(true);
        }

        private void FingerprintItemsVisibilityChanged()
        {
            // Example: a non-controller whose status is UpdateRequired gives false, while a
            // non-controller with no pending update gives true and shows both access point groups.
            IsFingerprintItemsVisible = IsController == false && DeviceUpdateRequired == false;
        }
        /// <summary>
        /// Because this is async void and nothing awaits it, every exception is caught and logged
        /// here, and IsBusy is reset in finally.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                IsBusy = true;

                if (parameters.TryGetValue("DeviceDetails", out DeviceDetailsDTO deviceDetailsDTO))
                {
                    DeviceDetails = deviceDetailsDTO;
                    deviceId = deviceDetailsDTO.Id;
                    originalDeviceName = deviceDetailsDTO.Name;
                    // Coming back from SelectIconPage keeps a name the user has typed.
                    DeviceName = DeviceName ?? deviceDetailsDTO.Name;
                    // Setting IsController recalculates the visibility of the access point groups
                    // before the list loads.
                    IsController = DeviceTypeHelper.IsController(deviceDetailsDTO.DeviceType);
                    IsUpdating = deviceDetailsDTO.SystemStatus == DeviceSystemStatus.Updating;
                    if (deviceDetailsDTO.SystemStatus == DeviceSystemStatus.UpdateRequired)
                        DeviceUpdateRequired = true;

                    // Raised explicitly so the page refreshes all four, including IsUpdating,
                    // which has no notifying setter.
                    RaisePropertyChanged(nameof(DeviceName));
                    RaisePropertyChanged(nameof(IsController));
                    RaisePropertyChanged(nameof(IsUpdating));
                    RaisePropertyChanged(nameof(DeviceUpdateRequired));
                }
                if (parameters.TryGetValue("SelectedAccessPointId", out int accessPointId))
                {
                    // When the key is absent the previous value stays; LoadDevicesAsync overwrites
                    // it if it finds the access point holding the device.
                    IntialSelectedAccessPointId = accessPointId;
                }
                if (parameters.TryGetValue("SelectedAccessPointName", out string accessPointName))
                {
                    AccessPointName = accessPointName;
                    RaisePropertyChanged(nameof(AccessPointName));
                }
                // Without SelectedType the type falls back to Private; the setter also refreshes
                // the custom card's image.
                if (parameters.TryGetValue("SelectedType", out AccessPointTypeEnum accessPointType))
                    AccessPointType = accessPointType;
                else
                    AccessPointType = AccessPointTypeEnum.Private;

                RaisePropertyChanged(nameof(AccessPointType));
                // Runs after IsController is known, because that value decides whether access
                // points are fetched at all.
                await LoadDevicesAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(new EventId(32, "EditDevicePage"), e, "Failed to get DeviceDetails");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Also bound to RefreshCommand. For a controller, the empty list clears the cards.
        /// Otherwise one overview call is followed by one device lookup per access point, in order,
        /// until the first that lists this device. With the device in the third access point, four
        /// calls are made in total.
        /// </summary>
        private async Task LoadDevicesAsync()
        {
            if (IsController)
            {
                //controller has no accesspoint
                AccessPoints = new List<SelectableAccesssPointViewModel>();
                SelectedAccessPoint = null;
            }
            else
            {
                IsRefreshing = true;
                var accessPoints = await AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
                AccessPoints = accessPoints.Select(a =>
                     {
                         return new SelectableAccesssPointViewModel(a);
                     }).ToList();

                // Assigning AccessPoints above already rebuilt the cards, so the flag set in this
                // loop reaches a card only through SyncSelectedItem.
                foreach (var accessPoint in AccessPoints)
                {
                    var accessPointDetails = await AccessPointClient.GetDevicesForAccessPointAsync(accessPoint.AccessPoint.Id).ConfigureAwait(true);
                    if (accessPointDetails.IdentificationDevices.Any(ident => ident.DeviceId == DeviceDetails.Id))
                    {
                        accessPoint.IsSelected = true;
                        SelectedAccessPoint = accessPoint;
                        IntialSelectedAccessPointId = accessPoint.AccessPoint.Id;
                        break;
                    }
                }
                IsRefreshing = false;
                SyncSelectedItem();
                RaisePropertyChanged(nameof(IsRefreshing));
                RaisePropertyChanged(nameof(AccessPoints));
                RaisePropertyChanged(nameof(SelectedAccessPoint));
            }
        }
        /// <summary>
        /// Copies the selection flag from AccessPoints onto the cards by position, clearing every
        /// card first.
        /// </summary>
        private void SyncSelectedItem()
        {
            int index = AccessPoints.IndexOf(a => a.IsSelected);
            AccessPointsGroup.ListItems.ForEach(a =>
            {
                a.IsSelected = false;
            });
            // IndexOf returns -1 when no access point is selected (a device without one); then no
            // card is selected. AccessPointsGroup.ListItems must be built from AccessPoints in the
            // same order.
            if (index >= 0)
            {
                AccessPointsGroup.ListItems[index].IsSelected = true;
            }
        }

        private async Task OnNavigatingBackAsync()
        {
            // The device id is passed back under SelectedDeviceId on every back navigation,
            // whether or not anything was saved.
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("SelectedDeviceId", deviceId);
            await NavigationService.GoBackAsync(navigationParameters).ConfigureAwait(true);
        }

        private void OnDeviceNameChanged(string value)
        {
            // SetProperty returns true only when the value changed, so the card header and
            // IsValidName are updated only then.
            if (SetProperty(ref deviceName, value, nameof(DeviceName)))
            {
                DeviceItem.Header = DeviceName;
                RaisePropertyChanged(nameof(IsValidName));
            }
        }

        private void OnIsControllerChanged(bool value)
        {
            // Visibility is recalculated even when the value did not change.
            SetProperty(ref isController, value, nameof(IsController));
            FingerprintItemsVisibilityChanged();
        }

        private void OnDeviceUpdateRequiredChanged(bool value)
        {
            SetProperty(ref deviceUpdateRequired, value, nameof(DeviceUpdateRequired));
            FingerprintItemsVisibilityChanged();
        }

        private void OnAccessPointNameChanged(string value)
        {
            SetProperty(ref accessPointName, value, nameof(AccessPointName));
            // The header copy runs on every set, including values that came from the card itself.
            CustomItem.Header = AccessPointName;
        }

        private void OnAccessPointTypeChanged(AccessPointTypeEnum value)
        {
            SetProperty(ref accessPointType, value, nameof(AccessPointType));

            // The custom card's image key is derived from the type by a new converter on each
            // change.
            CustomItem.ImageKey = new AccessPointTypeToImageConverter().Convert(AccessPointType, typeof(ImageSource), null, System.Globalization.CultureInfo.CurrentCulture) as string;
        }

        private void OnAccessPointsChanged(List<SelectableAccesssPointViewModel> value)
        {
            SetProperty(ref accessPoints, value, nameof(AccessPoints));
            // Every assignment rebuilds the cards, including the empty list used for controllers.
            UpdateAccessPoints();
        }

        private void OnSelectedAccessPointChanged(SelectableAccesssPointViewModel value)
        {
            SetProperty(ref selectedAccessPoint, value, nameof(SelectedAccessPoint));
        }

        private void OnIsFingerprintItemsVisibleChanged(bool value)
        {
            SetProperty(ref isFingerprintItemsVisible, value, nameof(IsFingerprintItemsVisible));
            // Both access point groups are always shown or hidden together.
            AccessPointsGroup.IsVisible = IsFingerprintItemsVisible;
            CustomItemGroup.IsVisible = IsFingerprintItemsVisible;
     }

    }

    /// <summary>
    /// Wraps an access point overview with the selection flag from SelectableViewModel; it serves
    /// as a list entry and as the command parameter of its card.
    /// </summary>
    public class SelectableAccesssPointViewModel : SelectableViewModel
    {
        private AccessPointOverviewDTO accessPointOverviewDTO;

        public AccessPointOverviewDTO AccessPoint { get => accessPointOverviewDTO; set => SetProperty(ref accessPointOverviewDTO, value); }
        public SelectableAccesssPointViewModel(AccessPointOverviewDTO accessPointOverviewDTO)
        {
            // A null DTO is rejected, so code reading AccessPoint.Id can rely on it after
            // construction.
            this.AccessPoint = accessPointOverviewDTO ?? throw new ArgumentNullException(nameof(accessPointOverviewDTO));
        }
    }
}
