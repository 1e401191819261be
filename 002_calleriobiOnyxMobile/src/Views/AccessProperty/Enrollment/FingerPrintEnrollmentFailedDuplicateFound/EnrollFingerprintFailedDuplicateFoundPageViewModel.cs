/*
 * Backs a page that lets the user either retry or abandon a fingerprint enrollment tracked by a
 * shared wizard object. Retry asks the wizard for a navigation result and hands it to the
 * navigation service. Cancel first deletes the access property when this was not a re-enrollment,
 * then asks the wizard to finish and navigates to the result. Both paths read the access property
 * id and enrollment data from the same wizard instance.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollmentFailedDuplicateFound
{
  public class EnrollFingerprintFailedDuplicateFoundPageViewModel : PageViewModel
  {
    readonly IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider;
    readonly IEnrollFingerprintWizard enrollFingerprintWizard;
    readonly ILogger<EnrollFingerprintFailedDuplicateFoundPageViewModel> logger;

    /// <summary>
    /// Read from the provider on every use rather than stored, so each call gets whatever client
    /// the provider holds at that moment.
    /// </summary>
    IAccessPropertyServiceClient AccessPropertyClient => accessPropertyClientProvider.ServiceClient;

    [PublicAPI]
    public ICommand RetryCommand { get; }

    [PublicAPI]
    public ICommand CancelCommand { get; }

    public EnrollFingerprintFailedDuplicateFoundPageViewModel(
      IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider,
      IEnrollFingerprintWizard enrollFingerprintWizard,
      IBaseServices baseServices,
      ILogger<EnrollFingerprintFailedDuplicateFoundPageViewModel> logger) : base(baseServices)
    {
      this.accessPropertyClientProvider = accessPropertyClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
      this.enrollFingerprintWizard = enrollFingerprintWizard ?? throw new ArgumentNullException(nameof(enrollFingerprintWizard));
      this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
      // Both commands are built in the constructor, after the null checks.
      RetryCommand = this.CreateCommand(RetryAsync);
      CancelCommand = this.CreateCommand(CancelAsync);
    }

    async Task RetryAsync()
    {
      logger.LogDebug($"{nameof(RetryAsync)}: Retry fingerprint enrollment for access property Id '{enrollFingerprintWizard.AccessPropertyId}'");
      var wizardNavigationResult = enrollFingerprintWizard.RetryEnrollment();
      // ConfigureAwait(true) resumes on the captured context.
      await NavigationService.NavigateAsync(wizardNavigationResult).ConfigureAwait(true);
    }

    async Task CancelAsync()
    {
      logger.LogDebug($"{nameof(CancelAsync)}: Cancel fingerprint enrollment for access property Id '{enrollFingerprintWizard.AccessPropertyId}'");
      // A first-time enrollment removes the access property it created, while a re-enrollment
      // keeps the existing one.
      if (!enrollFingerprintWizard.FingerPrintEnrollmentData.IsReEnrollment)
      {
        // Awaited before FinishEnrollment, so if the delete throws, the wizard is not finished and
        // no navigation happens.
        await AccessPropertyClient.DeleteAccessPropertyAsync(enrollFingerprintWizard.AccessPropertyId).ConfigureAwait(true);
      }
      var wizardNavigationResult = enrollFingerprintWizard.FinishEnrollment();
      await NavigationService.NavigateAsync(wizardNavigationResult).ConfigureAwait(true);
    }
  }
}
