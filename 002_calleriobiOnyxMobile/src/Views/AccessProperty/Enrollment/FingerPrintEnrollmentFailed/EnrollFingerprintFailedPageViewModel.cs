/*
 * Handles the two choices offered after a fingerprint enrollment fails: retry or cancel. Both
 * commands read state held by the shared enrollment wizard and navigate to whatever result that
 * wizard returns. Cancelling may first delete the access property through the service client, then
 * finishes the wizard; retrying makes no service call.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentFailed
{
    /// <summary>
    /// View model for a page that is shown when the fingerprint enrollment failed.
    /// </summary>
    public class EnrollFingerprintFailedPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IAccessPropertyServiceClient>
            accessPropertyClientProvider;

        private readonly IEnrollFingerprintWizard enrollFingerprintWizard;
        private readonly ILogger<EnrollFingerprintFailedPageViewModel> logger;

        /// <summary>
        /// Read from the provider on each use rather than stored, so every call gets the provider's
        /// current client.
        /// </summary>
        private IAccessPropertyServiceClient AccessPropertyClient => accessPropertyClientProvider.ServiceClient;

        public EnrollFingerprintFailedPageViewModel(
            IServiceClientProvider<IAccessPropertyServiceClient>
                accessPropertyClientProvider,
            IEnrollFingerprintWizard enrollFingerprintWizard,
            IBaseServices baseServices,
            ILogger<EnrollFingerprintFailedPageViewModel> logger
        )
            : base(baseServices)
        {
            this.accessPropertyClientProvider = accessPropertyClientProvider 
                                                ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
            this.enrollFingerprintWizard = enrollFingerprintWizard
                                           ?? throw new ArgumentNullException(nameof(enrollFingerprintWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            
            RetryCommand = this.CreateCommand(RetryAsync);
            CancelCommand = this.CreateCommand(CancelAsync);
        }

        public ICommand RetryCommand { get; }
        public ICommand CancelCommand { get; }

        private async Task RetryAsync()
        {
            logger.LogDebug($"{nameof(RetryAsync)}: Retry fingerprint enrollment for access property Id '{enrollFingerprintWizard.AccessPropertyId}'");
            // The wizard chooses the retry destination; this view model only logs and navigates to
            // it.
            var navigationResult = enrollFingerprintWizard.RetryEnrollment();
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }

        private async Task CancelAsync()
        {
            logger.LogDebug($"{nameof(CancelAsync)}: Cancel fingerprint enrollment for access property Id '{enrollFingerprintWizard.AccessPropertyId}'");
            // Deletion is skipped when there is no enrollment data or when it is a re-enrollment,
            // so only a first-time enrollment's access property is removed.
            if (enrollFingerprintWizard.FingerPrintEnrollmentData != null &&
                !enrollFingerprintWizard.FingerPrintEnrollmentData.IsReEnrollment)
            {
                // Awaited before finishing, so navigation happens only after the delete completes;
                // if the delete throws, the wizard is not finished and no navigation occurs.
                await AccessPropertyClient.DeleteAccessPropertyAsync(
                    enrollFingerprintWizard.AccessPropertyId
                ).ConfigureAwait(true);
            }

            // Runs on every cancel, whether or not a delete was made.
            var finishResult = enrollFingerprintWizard.FinishEnrollment();
            await NavigationService.NavigateAsync(finishResult).ConfigureAwait(true);
        }
    }
}
