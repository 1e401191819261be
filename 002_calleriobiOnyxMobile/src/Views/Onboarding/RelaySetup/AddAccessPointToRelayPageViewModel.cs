/*
 * Lets the user tick access points for a relay function and hands the choice back to the previous
 * page. On navigation it loads the current system's access point overviews once and wraps each one
 * in a selectable item. It then re-ticks any access points passed in and remembers a relay being
 * edited, if one was passed. Done collects the ticked access points and goes back with them, using
 * the same parameter keys it reads, plus the relay when one is being edited.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.SystemChoice.SystemForbidden;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    public class AddAccessPointToRelayPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<AddAccessPointToRelayPageViewModel> logger;

        /// <summary>
        /// Null until the first successful load. HandleOnNavigatedToAsync fetches only while this
        /// is null, so later navigations reuse the loaded items and their selection state.
        /// </summary>
        private IList<SelectableAccessPointViewModel>? accessPoints;

        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;
        /// <summary>
        /// Each item counts as 84, so 5 access points give 420. The value is null while the list is
        /// not loaded.
        /// </summary>
        public double? AccessPointsCollectionHeight => AccessPoints?.Count * 84;

        public RelayFunctionViewModel CurrentRelayFunction { get; set; }

        public IList<SelectableAccessPointViewModel> AccessPoints
        {
            get => accessPoints;
            // The height is derived from the list, so its change is raised together with the
            // list's.
            set { SetProperty(ref accessPoints, value); RaisePropertyChanged(nameof(AccessPointsCollectionHeight)); }
        }

        public ICommand DoneCommand { get; set; }

        public AddAccessPointToRelayPageViewModel(IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider, IUserInteractionService userInteractionService, IBaseServices baseServices, ILogger<AddAccessPointToRelayPageViewModel> logger)
            : base(baseServices)
        {
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            DoneCommand = this.CreateCommand(DoneAsync);
        }

        /// <summary>
        /// The awaitable work lives in HandleOnNavigatedToAsync; this override only chains it after
        /// the base handling.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            if (AccessPoints == null)
            {
                try
                {
                    var accessPointOverviewDTOs = await AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
                    this.AccessPoints = new List<SelectableAccessPointViewModel>(accessPointOverviewDTOs.Select((accessPoint) => new SelectableAccessPointViewModel(accessPoint)));
                }
                catch (ForbiddenException)
                {
                    // After a forbidden response the list stays null and the user is sent to the
                    // logged-out page.
                    await NavigationService.NavigateAsync(nameof(UserLoggedOutPage)).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and shown as a connection error. AccessPoints
                    // stays null, so the next navigation retries the load.
                    logger.LogError(ex.Message);
                    await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
                }
            }

            // Items are only ever set to selected here, never cleared. Matching uses the passed
            // list's Contains, so it depends on how AccessPointOverviewDTO defines equality.
            if (AccessPoints != null && parameters.TryGetValue("ChosenAccessPointsForRelay", out List<AccessPointOverviewDTO>? selectedAccessPointsParam))
            {
                AccessPoints.Where((selectableAccessPoint) => selectedAccessPointsParam!.Contains(selectableAccessPoint.AccessPoint))
                    .ForEach((selectableAccessPoint) => selectableAccessPoint.IsSelected = true);
            }

            if (parameters.TryGetValue<RelayFunctionViewModel>("ChosenRelayForEdit", out var relayWithAccessPointsToEdit))
            {
                // The caller passes the relay when an existing relay function is being edited.
                CurrentRelayFunction = relayWithAccessPointsToEdit!;
            }
            else
            {
                // Reset when no relay is passed, so an earlier edit target does not carry over
                // into a later visit.
                CurrentRelayFunction = null!;
            }
        }

        private async Task DoneAsync()
        {
            // Does nothing while the list is not loaded, for example after a failed load.
            if (AccessPoints == null)
            {
                return;
            }

            // Only ticked items are returned, in list order; the result is empty if nothing is
            // ticked.
            var selectedAccessPoints = AccessPoints
                .Where((selectableAccessPoint) => selectableAccessPoint.IsSelected)
                .Select((selectableAccessPoint) => selectableAccessPoint.AccessPoint)
                .ToList();

            var navParameters = new NavigationParameters
            {
                {"ChosenAccessPointsForRelay", selectedAccessPoints }
            };

            // The relay is passed back only when one was received on navigation, keeping the edit
            // context for the previous page.
            if (CurrentRelayFunction is not null)
            {
                navParameters.Add("ChosenRelayForEdit", CurrentRelayFunction);
            }

            await this.NavigationService.GoBackAsync(navParameters).ConfigureAwait(true);
        }
    }
}
