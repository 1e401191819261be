/*
 * Deletes a webhook the user set up and closes the page. The constructor passes every service to
 * the shared webhook base, and the remove command runs the handler through the base's
 * LoadingCommand. A saved webhook goes through three steps in order: the server delete, the cache
 * invalidation, then the device rules update. Any failure there shows an error and keeps the page
 * open.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyBase;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail
{
    /// <summary>
    /// Edits one of the user's own HTTP calls; adds removing it to the shared webhook editing.
    /// </summary>
    public class WebhookDetailPageViewModel : WebhookDetailBaseViewModel
    {
        public WebhookDetailPageViewModel(IBaseServices baseServices,
                                          IFunctionWebhookServiceClient functionWebhookServiceClient,
                                          IFunctionServiceClient functionServiceClient,
                                          ISystemServiceClient systemServiceClient,
                                          IAppStateService appStateService,
                                          IUserInteractionService userInteractionService,
                                          IDeviceServiceClient deviceServiceClient,
                                          IDeviceRulesServiceClient deviceRulesServiceClient,
                                          IStatusCodeAlertService statusCodeAlertService)
            : base(baseServices, functionWebhookServiceClient, functionServiceClient, systemServiceClient, appStateService, userInteractionService, deviceServiceClient, deviceRulesServiceClient, statusCodeAlertService)
        { }

        /// <summary>
        /// The property builds a new command on each read.
        /// </summary>
        public ICommand RemoveWebhookCommand => LoadingCommand(OnRemoveWebhookAsync);

        /// <summary>
        /// A webhook that was never saved has nothing to delete; the page just closes.
        /// </summary>
        private async Task OnRemoveWebhookAsync()
        {
            if (!IsNewWebhook)
            {
                try
                {
                    // The delete comes first, so the later steps run only once the server has
                    // removed the webhook.
                    await functionWebhookServiceClient.DeleteFunctionWebhookAsync(Webhook.FunctionWebhookId).ConfigureAwait(true);
                    // The cached webhook list is dropped only after a delete that succeeded.
                    functionWebhookServiceClient.InvalidateEncryptedFunctionWebhooksCache();
                    await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // A failure in any of the three steps lands here. Steps already done are not
                    // undone, so the delete can stand even if the device rules update failed.
                    await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
                    // Returning here skips the navigation, so the page stays open and no reload is
                    // requested.
                    return;
                }
            }

            // A new webhook and a successful delete both reach this line, and each asks the
            // previous page to reload.
            await NavigationService.GoBackAsync(new NavigationParameters { { "ForceReload", true } }).ConfigureAwait(true);
        }
    }
}
