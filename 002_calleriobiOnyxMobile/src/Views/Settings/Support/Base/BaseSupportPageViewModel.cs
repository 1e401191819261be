/*
 * Drives the support-request pages: it takes a notification from the navigation parameters, lets
 * the user accept or decline it, and moves to the next page. Initialize stores the notification,
 * and OnNavigatedTo then reads it. If there is no notification, the user is told the request is
 * already done and is sent to the dashboard. If the user is flagged as not a system administrator,
 * a warning is shown. Accepting calls the support action service method that matches the
 * notification's kind, then opens the success page with the same notification. Declining calls a
 * decline method and returns to the dashboard.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Support;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.FormsServices.Support;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using Prism.Navigation;
using Prism.Services;

namespace callerio.biOnyx.Mobile.Views.Settings.Support.Base
{
    public class BaseSupportPageViewModel : PageViewModel, IInitialize
    {
        /// <summary>
        /// Public so derived pages and outside callers can run support actions; it is set only
        /// once, in the constructor.
        /// </summary>
        public readonly ISupportActionService SupportActionService;
        private readonly IPageDialogService pageDialogService;

        public BaseSupportPageViewModel(
            IBaseServices baseServices,
            ISupportActionService supportActionService,
            IPageDialogService pageDialogService)
            : base(baseServices)
        {
            // Null dependencies throw here at construction rather than failing later on first use.
            SupportActionService = supportActionService ?? throw new ArgumentNullException(nameof(supportActionService));
            this.pageDialogService = pageDialogService ?? throw new ArgumentNullException(nameof(pageDialogService));
        }

        public NotificationOverviewDTO? Notification { get; set; }

        public virtual void Initialize(INavigationParameters parameters)
        {
            // If the "Notification" key is missing, RetrieveNotificationFromParameters calls
            // ExceptionHelper.ThrowNewArgumentNullException, so these pages must be navigated to
            // with that parameter.
            Notification = RetrieveNotificationFromParameters(parameters);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // A null notification is treated as an already-completed request: the user sees an
            // alert and is then sent to the dashboard.
            if (Notification is null)
            {
                // IsBusy stays raised until both the alert and the navigation have been awaited.
                IsBusy = true;
                await pageDialogService
                    .DisplayAlertAsync(
                        Translations.SupportRequest,
                        Translations.SupportRequestAlreadyCompleted,
                        Translations.Ok)
                    .ConfigureAwait(true);
                // The leading slash makes this an absolute Prism navigation, which replaces the
                // navigation stack instead of pushing onto it.
                await NavigationService.NavigateAsync("/DashboardMainPage")
                    .ConfigureAwait(true);

                IsBusy = false;
            }
            else if (parameters.TryGetValue("IsSysAdminBool", out bool isSysAdmin) && !isSysAdmin)
            {
                // Only an explicit false under "IsSysAdminBool" shows this warning; if the key is
                // missing, nothing is shown, and the page stays open in both cases.
                IsBusy = true;
                await pageDialogService
                    .DisplayAlertAsync(
                        Translations.SupportRequest,
                        Translations.OnlyAllowedForSysAdmins,
                        Translations.Ok)
                    .ConfigureAwait(true);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each read of this property builds a new command that wraps OnDeclineAsync through
        /// LoadingCommand.
        /// </summary>
        public ICommand DeclineCommand => LoadingCommand(OnDeclineAsync);

        private async Task OnDeclineAsync()
        {
            // Biometric-collection requests have their own decline call; every other kind uses the
            // generic decline.
            if (Notification.IsCollectBiometricDataNotification())
            {
                await SupportActionService.DeclineCollectBiometricDataAsync(Notification).ConfigureAwait(true);
            }
            else
            {
                await SupportActionService.DeclineSupportActionAsync(Notification!).ConfigureAwait(true);
            }

            // The dashboard is reached whichever decline call was made.
            await NavigationService.NavigateAsync("/DashboardMainPage")
                .ConfigureAwait(true);
        }

        public async Task OnAcceptAsync()
        {
            // Kinds are checked in a fixed order and the first match wins. For the first four, a
            // false result from the service returns early, so the success page is not opened.
            if (Notification.IsCollectBiometricDataNotification())
            {
                var action = await SupportActionService
                    .AllowCollectBiometricDataAsync(Notification, true)
                    .ConfigureAwait(true);

                if (!action)
                {
                    return;
                }
            }
            else if (Notification.IsSensorRotationAndFlipNotification())
            {
                var action = await SupportActionService
                    .SetSensorRotationAndFlipAsync(Notification).ConfigureAwait(true);

                if (!action)
                {
                    return;
                }
            }
            else if (Notification.IsCollectAppLogsNotification())
            {
                var action = await SupportActionService
                    .AllowCollectAppLogsAsync(Notification, true).ConfigureAwait(true);

                if (!action)
                {
                    return;
                }
            }
            else if (Notification.IsSendAppLogsNotification())
            {
                var action = await SupportActionService
                    .AllowStoreCollectedAppLogsAsync(Notification, true).ConfigureAwait(true);

                if (!action)
                {
                    return;
                }
            }
            else
            {
                // Reached by any notification that matches none of the four checks; this call's
                // result is not checked.
                await SupportActionService.ProcessLogsAsync(Notification).ConfigureAwait(true);
            }

            // The success page gets the same notification, so its own Initialize finds the key it
            // needs.
            await GoNextWithNotificationAsync(nameof(SuccessSupportPage)).ConfigureAwait(true);
        }

        /// <summary>
        /// Uses the "Notification" key, which is the key RetrieveNotificationFromParameters reads
        /// on the target page.
        /// </summary>
        public async Task<INavigationResult> GoNextWithNotificationAsync(string nextPath)
            => await NavigationService.NavigateAsync(
                nextPath,
                new NavigationParameters
                {
                    { "Notification", Notification },
                }).ConfigureAwait(true);

        private NotificationOverviewDTO RetrieveNotificationFromParameters(INavigationParameters parameters)
        {
            NotificationOverviewDTO? notification = null;

            if (parameters.TryGetValue("Notification", out NotificationOverviewDTO outputNotification))
            {
                notification = outputNotification;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), nameof(Notification));
            }

            return notification;
        }
    }
}
