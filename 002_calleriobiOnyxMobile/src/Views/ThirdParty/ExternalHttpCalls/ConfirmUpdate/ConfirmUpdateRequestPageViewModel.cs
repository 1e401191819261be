/*
 * Shows a pending update to a function webhook beside its current version and lets the user accept
 * or discard it. InitializeAsync must run first: it reads the current webhook summary from the
 * navigation parameters and fetches the requested update by the same webhook id, filling
 * OldWebhook and NewWebhook. Confirming clears the update's modification state, decrypts its
 * definition with the current system's third-party key and saves it as an internal webhook.
 * Removing deletes the webhook by id and refreshes the device rules document. Both commands then
 * navigate back.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Extensions;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls.ConfirmUpdate
{
    public class ConfirmUpdateRequestPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IFunctionWebhookServiceClient> functionWebhookServiceClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        private readonly IAppStateService appStateService;
        private readonly IUserInteractionService userInteractionService;

        /// <summary>
        /// Both service clients are read from their providers on each access rather than held from
        /// construction.
        /// </summary>
        private IFunctionWebhookServiceClient FunctionWebhookClient => functionWebhookServiceClientProvider.ServiceClient;
        private ISystemServiceClient SystemServiceClient => systemClientProvider.ServiceClient;
        /// <summary>
        /// OldWebhook and NewWebhook are plain auto-properties that raise no change notification
        /// themselves, so InitializeAsync raises it after setting them.
        /// </summary>
        public InternalFunctionWebhookSummaryDTO OldWebhook { get; set; }
        public EncryptedFunctionWebhookDTO NewWebhook { get; set; }

        public ConfirmUpdateRequestPageViewModel(IBaseServices baseServices,
                                                 IServiceClientProvider<IFunctionWebhookServiceClient> functionWebhookServiceClientProvider,
                                                 IServiceClientProvider<ISystemServiceClient> systemClientProvider,
                                                 IDeviceRulesServiceClient deviceRulesServiceClient,
                                                 IAppStateService appStateService,
                                                 IUserInteractionService userInteractionService) : base(baseServices)
        {
            this.functionWebhookServiceClientProvider = functionWebhookServiceClientProvider;
            this.systemClientProvider = systemClientProvider;
            this.functionWebhookServiceClientProvider = functionWebhookServiceClientProvider ?? throw new ArgumentNullException(nameof(functionWebhookServiceClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.deviceRulesServiceClient = deviceRulesServiceClient ?? throw new ArgumentNullException(nameof(deviceRulesServiceClient));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // The key "InternalFunctionWebhookSummaryDTOObject" must hold an
            // InternalFunctionWebhookSummaryDTO; when it is missing, the key name is passed to
            // ExceptionHelper.
            if (!parameters.TryGetValue("InternalFunctionWebhookSummaryDTOObject", out InternalFunctionWebhookSummaryDTO oldWebhook))
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "InternalFunctionWebhookSummaryDTOObject");
            }

            OldWebhook = oldWebhook;
            // The update is looked up by the old webhook's id, so both properties describe the
            // same webhook.
            NewWebhook = await FunctionWebhookClient.RequestedUpdateFunctionWebhookAsync(oldWebhook.FunctionWebhookId).ConfigureAwait(true);
            // Both notifications are raised only after the fetch completes, so bindings see the
            // two versions together.
            RaisePropertyChanged(nameof(OldWebhook));
            RaisePropertyChanged(nameof(NewWebhook));
        }

        /// <summary>
        /// The expression body calls LoadingCommand again on every read of this property.
        /// </summary>
        public ICommand RemoveFunctionCommand => LoadingCommand(OnRemoveFunctionAsync);

        private async Task OnRemoveFunctionAsync()
        {
            try
            {
                // The device rules document is refreshed only after the delete call returns
                // without throwing.
                await FunctionWebhookClient.DeleteFunctionWebhookAsync(NewWebhook.FunctionWebhookId).ConfigureAwait(true);
                await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // A failure in either call is shown to the user and not rethrown, so the
                // navigation back below still runs.
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }

            await NavigationService.GoBackAsync().ConfigureAwait(true);
        }

        public ICommand ConfirmModificationCommand => LoadingCommand(OnConfirmModificationAsync);

        private async Task OnConfirmModificationAsync()
        {
            // The pending modification state is cleared on the fetched update before it is
            // converted and saved.
            NewWebhook.ModificationState = null;
            var functionWebhookDefinitionDto = await DecryptFunctionWebhookDefinitionAsync(NewWebhook).ConfigureAwait(true);
            await FunctionWebhookClient.UpdateFunctionWebhookAsync(NewWebhook.ToInternalFunctionWebhookDTO(functionWebhookDefinitionDto)).ConfigureAwait(true);

            // Unlike removal, this passes ForceDontGoBackAgainBool set to true to the page being
            // returned to.
            await NavigationService.GoBackAsync(new NavigationParameters {{"ForceDontGoBackAgainBool", true}}).ConfigureAwait(true);
        }

        private async Task<FunctionWebhookDefinitionDTO> DecryptFunctionWebhookDefinitionAsync(EncryptedFunctionWebhookDTO encryptedFunctionWebhookDto)
        {
            // GetCurrentSystemId returns a nullable whose Value is read directly, so a current
            // system id must already be set in app state when this runs.
            var thirdPartyKeyDto = await SystemServiceClient.GetThirdPartyKeyAsync(appStateService.GetCurrentSystemId().Value).ConfigureAwait(false);
            // Awaiting with ConfigureAwait(false) lets these continuations resume off the captured
            // context, while the caller awaits with true so its own continuation returns to it.
            return await FunctionWebhookClient.DecryptFunctionWebhookDefinitionAsync(encryptedFunctionWebhookDto, thirdPartyKeyDto).ConfigureAwait(false);
        }
    }
}
