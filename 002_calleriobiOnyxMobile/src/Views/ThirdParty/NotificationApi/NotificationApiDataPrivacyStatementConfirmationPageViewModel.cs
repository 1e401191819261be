/*
 * Runs a confirmation page where the user must accept a data privacy statement before the
 * notification API is enabled for the current system. The toggle command sets
 * IsAcceptDataPrivacyStatementToggled, whose setter re-evaluates ConfirmCommand. ConfirmCommand
 * also observes IsBusy, so it is disabled while a request is running. Confirming reuses the stored
 * third-party key if the integration is already enabled, and otherwise generates a new pair. It
 * then sends the enable request and goes back with a flag asking the previous page to re-check
 * activation. Cancel and the back button return the same way.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi
{
    public class NotificationApiDataPrivacyStatementConfirmationPageViewModel : PageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<ISystemServiceClient> systemServiceClientProvider;
        private readonly IThirdPartyService thirdPartyService;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        private bool isAcceptDataPrivacyStatementToggled;

        public NotificationApiDataPrivacyStatementConfirmationPageViewModel(IBaseServices baseServices,
            IUserInteractionService userInteractionService, IServiceClientProvider<ISystemServiceClient> systemServiceClientProvider,
            IThirdPartyService thirdPartyService, IDeviceRulesServiceClient deviceRulesServiceClient)
            : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.systemServiceClientProvider = systemServiceClientProvider ?? throw new ArgumentNullException(nameof(systemServiceClientProvider));
            this.thirdPartyService = thirdPartyService ?? throw new ArgumentNullException(nameof(thirdPartyService));
            this.deviceRulesServiceClient = deviceRulesServiceClient ?? throw new ArgumentNullException(nameof(deviceRulesServiceClient));
            // The toggle value arrives as object and is cast straight to bool, so a parameter that
            // is not a bool throws InvalidCastException.
            OnAcceptDataPrivacyStatementToggledCommand = this.CreateCommand<object>((toggleValue) => { IsAcceptDataPrivacyStatementToggled = (bool)toggleValue; });
            ConfirmCommand = this.CreateCommand(ConfirmAsync, CanExecuteConfirmCommand).ObservesProperty(() => IsBusy);
            CancelCommand = this.CreateCommand(NavigateBackAndForceRefresh);
            OpenDataPrivacyStatementCommand = this.CreateCommand(OpenDataPrivacyStatementAsync);
        }

        public ICommandAdapter OnAcceptDataPrivacyStatementToggledCommand { get; }
        public ICommandAdapter ConfirmCommand { get; }
        public ICommandAdapter CancelCommand { get; }
        public ICommandAdapter OpenDataPrivacyStatementCommand { get; }

        private ISystemServiceClient SystemServiceClient => systemServiceClientProvider.ServiceClient;

        public bool IsAcceptDataPrivacyStatementToggled
        {
            get => isAcceptDataPrivacyStatementToggled;
            set
            {
                SetProperty(ref isAcceptDataPrivacyStatementToggled, value);
                // ConfirmCommand only observes IsBusy, so it is refreshed by hand here; without
                // this the confirm button would not react to the toggle.
                ConfirmCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task ConfirmAsync()
        {
            IsBusy = true;
            try
            {
                // Reading Value on the current system id throws if no system is set; this happens
                // inside the try, so it ends in the generic error branch.
                Guid systemIdGuid = BaseServices.appStateService.GetCurrentSystemId().Value;
                var isAlreadyGenerated = await SystemServiceClient.IsThirdPartyIntegrationEnabledAsync(systemIdGuid).ConfigureAwait(true);
                // If the integration is already enabled, the existing key is fetched, so
                // confirming again does not replace the key the server holds; only otherwise is a
                // new encrypted RSA key pair made locally.
                var keyPair = isAlreadyGenerated ? await SystemServiceClient.GetThirdPartyKeyAsync(systemIdGuid).ConfigureAwait(true)
                    : await this.thirdPartyService.GenerateAndEncryptRsaKeyPairAsync().ConfigureAwait(true);
                var apiEnableRequest = new EnableNotificationApiDto
                {
                    KeyPairDto = keyPair,
                    UserConfirmedDataPrivacyStatement = true,
                };
                await SystemServiceClient.EnableNotificationApiAsync(systemIdGuid, apiEnableRequest).ConfigureAwait(true);

#pragma warning disable 4014
                // The device rules update is started without awaiting, and the empty handler
                // swallows its errors, so a failure there never blocks going back.
                deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget(ex => { });
#pragma warning restore 4014

                DeactivateBusyDelayed();
                NavigateBackAndForceRefresh();
            }
            catch (ForbiddenException)
            {
                // A ForbiddenException from any of the service calls sends the user to the
                // logged-out page instead of showing a connection error.
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();
                // For any other failure the user stays on this page and sees a connection error
                // dialog.
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Example: toggle on and IsBusy false gives true; the toggle off or a request in progress
        /// gives false.
        /// </summary>
        private bool CanExecuteConfirmCommand() => IsAcceptDataPrivacyStatementToggled && !IsBusy;

        private void NavigateBackAndForceRefresh()
        {
            var parameters = new NavigationParameters
            {
                { "ForceCheckNotificationApiActivation", true }
            };
            // The ForceCheckNotificationApiActivation flag asks the previous page to re-check
            // activation; it is sent on confirm, cancel and the back button alike.
            NavigationService.GoBackAsync(parameters);
        }

        private Task OpenDataPrivacyStatementAsync() => thirdPartyService.OpenDataPrivacyStatementAsync();

        /// <summary>
        /// The back button takes the same path as Cancel, so the previous page also gets the
        /// re-check flag when the user leaves this way.
        /// </summary>
        public override void OnBackButtonPressed() => NavigateBackAndForceRefresh();
    }
}
