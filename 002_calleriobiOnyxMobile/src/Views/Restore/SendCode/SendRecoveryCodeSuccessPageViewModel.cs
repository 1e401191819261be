/*
 * Shows the outcome of sending a recovery code: Initialize reads the code and the recipient's name
 * from the navigation parameters and builds the confirmation text from them. The share command
 * passes those same two values to the key recovery service, while the exit and done commands both
 * go to the dashboard. Initialize must run before sharing, since sharing reads the properties it
 * sets.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.FormsServices.Restore;
using Microsoft.Extensions.Logging;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Restore.SendCode
{
    public class SendRecoveryCodeSuccessPageViewModel : PageViewModel, IInitialize
    {
        // ======================================================================
        // Fields
        // ======================================================================

        // PRIVATE
        private readonly IKeyRecoveryHandlingService systemKeyRecoveryService;

        // ======================================================================
        // Properties
        // ======================================================================

        // PRIVATE
        private string recoveryCode;

        public string RecoveryCode
        {
            get { return recoveryCode; }
            set { SetProperty(ref recoveryCode, value); }
        }

        private string toDisplayName;
        public string ToDisplayName
        {
            get { return toDisplayName; }
            set { SetProperty(ref toDisplayName, value); }
        }

        private string recoveryCodeSentText;
        public string RecoveryCodeSentText
        {
            get { return recoveryCodeSentText; }
            set { SetProperty(ref recoveryCodeSentText, value); }
        }


        // ======================================================================
        // Constructor
        // ======================================================================
        public SendRecoveryCodeSuccessPageViewModel(
            IKeyRecoveryHandlingService systemKeyRecoveryService,
            IBaseServices baseServices,
            ILogger<SendRecoveryCodeSuccessPageViewModel> logger) : base(baseServices)
        {
            // Fails at construction if the service is missing, instead of at the first share.
            this.systemKeyRecoveryService = systemKeyRecoveryService ?? throw new ArgumentNullException(nameof(systemKeyRecoveryService));
        }

        // ======================================================================
        // Methods
        // ======================================================================

        // PUBLIC

        public void Initialize(INavigationParameters parameters)
        {
            // A missing key leaves the variable null, so the properties below become null instead
            // of the call throwing.
            parameters.TryGetValue("RequestCode", out string requestCode);
            parameters.TryGetValue("RequesterName", out string requesterName);

            this.RecoveryCode = requestCode;
            this.ToDisplayName = requesterName;

            // The recipient name fills the placeholder in the localized text; a null name is
            // formatted as an empty string.
            RecoveryCodeSentText = string.Format(Translations.InvitationCodeSentText, ToDisplayName);
        }

        public ICommand ExitCommand => this.CreateCommand(OnExitAsync);
        private async Task OnExitAsync()
        {
            // The leading slash makes this an absolute Prism navigation, which replaces the
            // navigation stack so back cannot return to the recovery pages.
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }

        public ICommand ShareRecoveryCodeCommand => this.CreateCommand(OnShareRecoveryCodeAsync);
        private async Task OnShareRecoveryCodeAsync()
        {
            // Shares the values exactly as Initialize stored them.
            await systemKeyRecoveryService.ShareSheetAsync(RecoveryCode, ToDisplayName).ConfigureAwait(true);
        }

        public ICommand DoneCommand => this.CreateCommand(OnDoneAsync);
        private async Task OnDoneAsync()
        {
            // Same destination as the exit command, so both buttons end the flow the same way.
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }
    }
}
