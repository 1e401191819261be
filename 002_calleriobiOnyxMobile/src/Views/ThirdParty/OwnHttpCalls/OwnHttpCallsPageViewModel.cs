/*
 * Backs the page that lists the user's own function webhooks and lets them add one, open one, or
 * leave. When the page is navigated to, it loads every webhook and the system limits, keeps the
 * user's own webhooks for the list, and raises change notifications for the values the view binds
 * to. Whether a new webhook may be added depends on both the webhook count and the limits, so
 * setting the limits also refreshes the add state and its opacity. The three commands only
 * navigate, passing the tapped webhook when there is one.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.OwnHttpCalls
{
    public class OwnHttpCallsPageViewModel : callerio.biOnyx.Mobile.Common.PageViewModels.PageViewModel
    {
        private readonly IFunctionWebhookServiceClient functionWebhookServiceClient;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private ISystemServiceClient SystemClient => this.systemClientProvider.ServiceClient;

        private SystemLimitsDto systemLimits;

        public List<InternalFunctionWebhookSummaryDTO> FunctionWebhooks { get; set; }
        public IEnumerable<InternalFunctionWebhookSummaryDTO> AllFunctionWebhooks { get; set; }

        public string MaxWebhooksInfoText { get; set; }

        public bool CanAddNewWebhook => CanAddNewWebhookCheck();

        /// <summary>
        /// Returns true while nothing is loaded yet, because the own-webhook list is still null.
        /// After loading, it compares the count of all webhooks, not just the user's own, against
        /// the system maximum. It uses 5 as the maximum when the limits are not set. For example, 3
        /// webhooks with a limit of 5 gives true.
        /// </summary>
        private bool CanAddNewWebhookCheck()
        {
            if (SystemLimits is not null)
                return FunctionWebhooks is null || AllFunctionWebhooks.Count() < SystemLimits.MaxFunctionWebhookCount;

            return FunctionWebhooks is null || AllFunctionWebhooks.Count() < 5;
        }

        /// <summary>
        /// Fully opaque when adding is allowed and half transparent otherwise, so the add control
        /// looks disabled at the limit.
        /// </summary>
        public double AddWebhookOpacity
        {
            get
            {
                if (CanAddNewWebhook)
                    return 1;
                return 0.5;
            }
        }

        public SystemLimitsDto SystemLimits
        {
            get => systemLimits;
            // The add state and opacity are computed from the limits and are not stored, so they
            // must be re-announced whenever the limits change.
            set
            {
                SetProperty(ref systemLimits, value);
                RaisePropertyChanged(nameof(CanAddNewWebhook));
                RaisePropertyChanged(nameof(AddWebhookOpacity));
            }
        }

        public OwnHttpCallsPageViewModel(IBaseServices baseServices, IServiceClientProvider<ISystemServiceClient> systemClientProvider, IFunctionWebhookServiceClient functionWebhookServiceClient) : base(baseServices)
        {
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.functionWebhookServiceClient = functionWebhookServiceClient ?? throw new ArgumentNullException(nameof(functionWebhookServiceClient));
        }

        /// <summary>
        /// Because the method is async void, a failure cannot reach the caller, so every load error
        /// is caught here and shown to the user. ConfigureAwait(true) resumes on the captured
        /// context, which keeps the notifications on that context.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                AllFunctionWebhooks = await functionWebhookServiceClient.EnumerateFunctionWebhookAsync().ConfigureAwait(true);
                FunctionWebhooks = AllFunctionWebhooks.WhereOwnFunctionWebhooks().ToList();
                // The limits are loaded after the webhook lists so that the notifications raised
                // by this setter see the lists already filled.
                SystemLimits = await SystemClient.GetLimitsForCurrentSystemAsync().ConfigureAwait(true);
                RaisePropertyChanged(nameof(FunctionWebhooks));
                RaisePropertyChanged(nameof(CanAddNewWebhook));
                RaisePropertyChanged(nameof(AddWebhookOpacity));
                // Formats the total webhook count against the maximum, for example "3" of "5".
                // This reads the limits directly, so it must run after they have been loaded.
                MaxWebhooksInfoText = string.Format(System.Globalization.CultureInfo.CurrentCulture, Translations.CreatedFromOf,AllFunctionWebhooks.Count(),SystemLimits.MaxFunctionWebhookCount);
                RaisePropertyChanged(nameof(MaxWebhooksInfoText));
            }
            catch (Exception e)
            {
                await BaseServices.UserInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, e).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public ICommand WebhookTappedCommand
        {
            get
            {
                return LoadingCommand<InternalFunctionWebhookSummaryDTO>(OnWebhookTappedAsync);
            }
        }

        /// <summary>
        /// Passes the tapped webhook to the detail page under this key.
        /// </summary>
        private async Task OnWebhookTappedAsync(InternalFunctionWebhookSummaryDTO internalFunctionWebhookSummaryDTO)
        {
            var nav = new NavigationParameters
            {
                {"InternalFunctionWebhookSummaryDTOObject",internalFunctionWebhookSummaryDTO }
            };
            await NavigationService.NavigateAsync("WebhookDetailPage", nav).ConfigureAwait(true);
        }

        public ICommand AddWebhookCommand
        {
            get
            {
                return LoadingCommand(OnAddWebhookAsync);
            }
        }

        /// <summary>
        /// Opens the same detail page as a tapped webhook, but with no parameters.
        /// </summary>
        private async Task OnAddWebhookAsync()
        {
            await NavigationService.NavigateAsync("WebhookDetailPage", null).ConfigureAwait(true);
        }

        public ICommand BackCommand
        {
            get
            {
                return LoadingCommand(BackAsync);
            }
        }

        /// <summary>
        /// Navigates to the connections page by name instead of popping the navigation stack.
        /// </summary>
        private async Task BackAsync()
        {
            await NavigationService.NavigateAsync("SmartHomeConnectionsPage", null).ConfigureAwait(true);
        }
    }
}
