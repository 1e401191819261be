/*
 * A page view model that lists the third-party function webhooks of one integration and acts on
 * taps on them. On navigation it takes the integration name and builds the info text from it. It
 * then either goes back or reloads the list, which it filters from all function webhooks. A tap
 * dispatches on the webhook's modification state: it opens an edit page, opens an update
 * confirmation page, or asks to confirm a deletion and then deletes the webhook, refreshes device
 * rules and reloads or goes back. IntegrationName and IntegrationWebhooks are shared state between
 * these paths, and the go-back decision depends on the list from the previous load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Extensions;
using Prism.Navigation;
using Shiny;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls
{
    public class ExternalHttpCallsPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IFunctionWebhookServiceClient> functionWebhookServiceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;

        public string? IntegrationName { get; set; }
        public string? InfoText { get; set; }
        public List<InternalFunctionWebhookSummaryDTO>? IntegrationWebhooks { get; set; }

        /// <summary>
        /// Reads the client from the provider on every access instead of storing it, so each call
        /// uses whatever client the provider currently holds.
        /// </summary>
        private IFunctionWebhookServiceClient FunctionWebhookServiceClient
        {
            get
            {
                return functionWebhookServiceClientProvider.ServiceClient;
            }
        }

        public ExternalHttpCallsPageViewModel(IBaseServices baseServices,
                                              IServiceClientProvider<IFunctionWebhookServiceClient> functionWebhookServiceClientProvider,
                                              IUserInteractionService userInteractionService,
                                              IDeviceRulesServiceClient deviceRulesServiceClient)
            : base(baseServices)
        {
            this.functionWebhookServiceClientProvider = functionWebhookServiceClientProvider ?? throw new ArgumentNullException(nameof(functionWebhookServiceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceRulesServiceClient = deviceRulesServiceClient ?? throw new ArgumentNullException(nameof(deviceRulesServiceClient));
        }

        public System.Windows.Input.ICommand WebhookTappedCommand
        {
            get
            {
                // A new command wrapping OnWebhookTappedAsync is built each time this property is
                // read.
                return LoadingCommand<InternalFunctionWebhookSummaryDTO>(OnWebhookTappedAsync);
            }
        }

        private async Task OnWebhookTappedAsync(InternalFunctionWebhookSummaryDTO internalFunctionWebhookSummaryDTO)
        {
            // The switch has no default branch, so a webhook whose state matches none of the three
            // cases is ignored on tap.
            switch (internalFunctionWebhookSummaryDTO.IsModificationRequested())
            {
                case FunctionWebhookSummaryDTO.ModificationStateEnum.EditingMode:
                    await NavigateToEditWebhookAsync(internalFunctionWebhookSummaryDTO).ConfigureAwait(true);
                    break;
                case FunctionWebhookSummaryDTO.ModificationStateEnum.DeleteWebhook:
                    // Deletion needs the webhook id; if FunctionWebhookId is null, reading Value
                    // on the nullable Guid throws InvalidOperationException.
                    await ConfirmDeletionRequestAsync(internalFunctionWebhookSummaryDTO.FunctionWebhookId!.Value).ConfigureAwait(true);
                    break;
                case FunctionWebhookSummaryDTO.ModificationStateEnum.UpdateRequested:
                    await ConfirmUpdateRequestAsync(internalFunctionWebhookSummaryDTO).ConfigureAwait(true);
                    break;
            }
        }

        private async Task NavigateToEditWebhookAsync(InternalFunctionWebhookSummaryDTO internalFunctionWebhookSummaryDTO)
        {
            // The same parameter key and DTO are passed to ConfirmUpdateRequestAsync's page, so
            // the two navigations hand over data the same way.
            NavigationParameters navigationParameters = new()
            {
                { "InternalFunctionWebhookSummaryDTOObject", internalFunctionWebhookSummaryDTO }
            };

            await NavigationService.NavigateAsync("EditExternalWebhookPage", navigationParameters).ConfigureAwait(true);
        }

        private async Task ConfirmUpdateRequestAsync(InternalFunctionWebhookSummaryDTO internalFunctionWebhookSummaryDTO)
        {
            NavigationParameters navigationParameters = new()
            {
                { "InternalFunctionWebhookSummaryDTOObject", internalFunctionWebhookSummaryDTO }
            };

            await NavigationService.NavigateAsync("ConfirmUpdateRequestPage", navigationParameters).ConfigureAwait(true);
        }

        private async Task ConfirmDeletionRequestAsync(Guid functionWebhookId)
        {
            // The remove label is kept in a local so that the dialog's answer can be compared with
            // exactly that string; a Cancel answer or any other text leaves the webhook in place.
            string removeText = Translations.Remove;
            var answer = await userInteractionService.DisplayDialogAsync(Translations.FunctionNotAvailableTitle,
                                                                Translations.FunctionNotAvailableInfo,
                                                                Translations.Cancel,
                                                                removeText, Array.Empty<string>())
                .ConfigureAwait(true);
            if (answer.Equals(removeText, StringComparison.Ordinal))
            {
                try
                {
                    await FunctionWebhookServiceClient.DeleteFunctionWebhookAsync(functionWebhookId).ConfigureAwait(true);
                    // Device rules are refreshed only after the delete call returns; if the delete
                    // throws, this step is skipped and the error dialog is shown instead.
                    await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
                }

                // This runs after both success and error. If the list from the previous load held
                // exactly one webhook, for example the one just deleted, the page goes back with
                // ForceReload instead of showing an empty list.
                await LoadOrGoBackAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it, so load errors are caught and
        /// shown here rather than passed on.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The properties are plain auto-properties, so both change notifications must be
            // raised by hand for bindings to update.
            if (parameters.TryGetValue<string>(nameof(IntegrationName), out var value))
            {
                IntegrationName = value;
                InfoText = string.Format(Translations.CreateMoreFunctionsWithThirdPartyApp, IntegrationName);
                RaisePropertyChanged(nameof(IntegrationName));
                RaisePropertyChanged(nameof(InfoText));
            }
            else if (Shiny.GeneralExtensions.IsEmpty(IntegrationName))
            {
                // Reached only when no name parameter arrived and no name remains from an earlier
                // visit; when returning to the page, the stored name is kept.
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), nameof(IntegrationName));
            }

            try
            {
                // When ForceDontGoBackAgainBool is true, the page reloads even if exactly one
                // webhook was loaded earlier, instead of going back.
                await LoadOrGoBackAsync(parameters.HasBooleanWhichIsTrue("ForceDontGoBackAgainBool")).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }
        }

        private async Task LoadOrGoBackAsync(bool forceDontGoBackAgain = false)
        {
            // Uses the count from the previous load. On a first visit the list is null, the
            // comparison is false and the page loads; a count of 0 or 2 also leads to a load.
            if (this.IntegrationWebhooks?.Count == 1
                && !forceDontGoBackAgain)
            {
                await NavigationService.GoBackAsync(new NavigationParameters() { { "ForceReload", true } }).ConfigureAwait(true);
            }
            else
            {
                await LoadExternalHttpCallsFromIntegrationNameAsync().ConfigureAwait(true);
            }
        }

        private async Task LoadExternalHttpCallsFromIntegrationNameAsync()
        {
            var allEntries = await FunctionWebhookServiceClient.EnumerateFunctionWebhookAsync().ConfigureAwait(true);
            // Keeps only third-party webhooks whose integration name matches exactly, using a
            // case-sensitive ordinal comparison, so "Foo" and "foo" count as different
            // integrations.
            IntegrationWebhooks = allEntries.Where(x => x.IsThirdParty() && x.IntegrationName.Equals(IntegrationName, StringComparison.Ordinal)).ToList();
            // The whole list is replaced, so a notification is raised for the property itself.
            RaisePropertyChanged(nameof(IntegrationWebhooks));
        }
    }
}
