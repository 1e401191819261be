/*
 * View model for an integration webhooks page: on arrival it fills a bottom info text from a
 * translated template and a fixed third-party name, and its edit command opens the webhook detail
 * page.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyIntegrations
{
    public class IntegrationWebhooksPageViewModel : PageViewModel
    {
        public string BottomInfoText { get; set; }

        public IntegrationWebhooksPageViewModel(IBaseServices baseServices) : base(baseServices)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var thirdPartyName = "Bab Tec";

            // String.Format puts the name into the template's first placeholder.
            BottomInfoText = String.Format(Translations.ThirdPartyConfigureFunctionsFirstText, thirdPartyName);
            // The auto-property setter raises no change notification, so bindings only see the new
            // text after this call.
            RaisePropertyChanged(nameof(BottomInfoText));
        }

        /// <summary>
        /// Each read of this property calls LoadingCommand again with OnEditFunctionAsync.
        /// </summary>
        public ICommand EditFunctionCommand => LoadingCommand(OnEditFunctionAsync);

        private async Task OnEditFunctionAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, normally the UI thread.
            await NavigationService.NavigateAsync("WebhookDetailPage").ConfigureAwait(true);
        }
    }
}
