/*
 * Backs the page that renames an access point or changes its type. OnNavigatedTo keeps the
 * AccessPointOverviewDTO passed as "AccessPointDetails" as the baseline and wraps it in a fresh
 * EditAccessPointViewModel, then applies any "SelectedType" parameter on top. SaveCommand checks a
 * changed name for duplicates, sends the update and goes back. Both saving and BackCommand return
 * the access point id as "SelectedAccessPointId". Every save path clears IsBusy before it awaits a
 * dialog or navigation.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Edit
{
    public class EditAccessPointPageViewModel : PageViewModel
    {
        //private field
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<EditAccessPointPageViewModel> logger;
        /// <summary>
        /// Reads the provider's ServiceClient on each use instead of keeping one client in a field.
        /// </summary>
        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        private EditAccessPointViewModel editAccessPoint;
        private string namePlaceholder;

        //public property
        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");
        public AccessPointOverviewDTO AccessPointOverview { get; set; }
        public string NamePlaceholder { get => namePlaceholder; set => SetProperty(ref namePlaceholder, value); }
        public EditAccessPointViewModel EditAccessPoint { get => editAccessPoint; set => SetProperty(ref editAccessPoint, value); }

        //public ICommand
        public ICommand BackCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand SelectIconCommand { get; }

        //constructor
        public EditAccessPointPageViewModel(IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider, IUserInteractionService userInteractionService, IBaseServices baseServices, ILogger<EditAccessPointPageViewModel> logger) : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            EditAccessPoint = new EditAccessPointViewModel();
            BackCommand = this.CreateCommand(OnNavigatingBackAsync);
            SelectIconCommand = this.CreateCommand(SelectIconAsync);
            // Saving is allowed only while EditAccessPoint.IsValid is true. ObservesProperty makes
            // Prism re-check this whenever a change to IsValid is raised, which
            // EditAccessPointViewModel does on every IsChanged set.
            SaveCommand = this.CreateCommand(SaveAsync, () => EditAccessPoint.IsValid).ObservesProperty(() => EditAccessPoint.IsValid);
        }

        //override method
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.TryGetValue<AccessPointOverviewDTO>("AccessPointDetails", out var accessPointOverview))
                {
                    AccessPointOverview = accessPointOverview;
                    NamePlaceholder = AccessPointOverview.Name;
                    EditAccessPoint.Type = AccessPointOverview.AccessPointType;
                    EditAccessPoint = new EditAccessPointViewModel(accessPointOverview);
                    // The constructor sets Name and Type, which marks the editor as changed.
                    // Clearing IsChanged here makes the loaded values count as the unedited state,
                    // so Save starts disabled.
                    EditAccessPoint.AcceptChanges();
                }

                // A type passed in as "SelectedType" overrides the loaded one. Because Type sets
                // IsChanged with |=, a different type marks the editor as changed and can enable
                // saving.
                if (parameters.TryGetValue<AccessPointTypeEnum>("SelectedType", out var selectedType))
                {
                    EditAccessPoint.Type = selectedType;
                }

                // Throws when no details have reached this instance on this or an earlier
                // navigation. The catch below only logs it with event id 31, so nothing navigates
                // away here.
                _ = AccessPointOverview ?? throw new InvalidOperationException($"Property '{nameof(AccessPointOverview)}' is null.");
            }
            catch (Exception ex)
            {
                logger.LogError(new EventId(31, "EditAccessPointPage"), ex, "Failed to get AccessPointDetails");
            }

        }

        //private method
        private async Task SaveAsync()
        {
            IsBusy = true;

            try
            {
                // The duplicate check runs only when the name has changed (string != is an ordinal
                // comparison). Saving only a type change, with "Door" kept as "Door", makes no
                // lookup.
                if (EditAccessPoint.Name != AccessPointOverview.Name)
                {
                    var doesNameExist = await AccessPointClient.AccessPointExistsAsync(EditAccessPoint.Name).ConfigureAwait(true);

                    if (doesNameExist == true)
                    {
                        // Busy is cleared before the dialog is awaited. Returning then leaves the
                        // user on the page to choose another name.
                        IsBusy = false;
                        await userInteractionService.DisplayDialogAsync(Translations.AccessPointAlreadyExistsTitle, string.Format(Translations.AccessPointAlreadyExistsText, EditAccessPoint.Name), Translations.Ok).ConfigureAwait(true);
                        return;
                    }
                }

                var updateAccessPoint = new UpdateAccessPointDTO(EditAccessPoint.Name, EditAccessPoint.Type);
                await AccessPointClient.UpdateAccessPointAsync(AccessPointOverview.Id, updateAccessPoint).ConfigureAwait(true);

                IsBusy = false;
                await OnNavigatingBackAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                // A ForbiddenException from either service call sends the user to
                // UserLoggedOutPage instead of showing an error.
                IsBusy = false;
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Any other exception, including one from the navigation back after saving, is
                // shown as a data access error with the exception attached.
                IsBusy = false;
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex)
                                            .ConfigureAwait(true);
            }
        }

        private async Task SelectIconAsync()
        {
            // Passes the current type to the icon page. A "SelectedType" parameter on a later
            // navigation to this page is applied in OnNavigatedTo.
            var navigationParameters = new NavigationParameters
            {
                { "SelectedType", EditAccessPoint.Type }
            };

            await NavigationService.NavigateAsync("SelectIconPage", navigationParameters).ConfigureAwait(true);
        }

        private async Task OnNavigatingBackAsync()
        {
            var navigationParameters = new NavigationParameters
            {
                { "SelectedAccessPointId", AccessPointOverview.Id }
            };

            await NavigationService.GoBackAsync(navigationParameters).ConfigureAwait(true);
        }

    }
}
