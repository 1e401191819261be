using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Enrollment;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.EnrollmentHint
{
    /// <summary>
    /// Step of the fingerprint enrollment wizard that shows how to lay the finger on the reader
    /// before the scan starts.
    /// </summary>
    public class EnrollmentHintPageViewModel : WizardStepPageViewModel
    {
        private readonly IEnrollFingerprintWizard enrollFingerprintWizard;
        private readonly IServiceClientProvider<IEnrollmentServiceClient> enrollmentClientProvider;
        private bool canContinue = true;

        public EnrollmentHintPageViewModel(IBaseServices baseServices, IEnrollFingerprintWizard enrollFingerprintWizard, IServiceClientProvider<IEnrollmentServiceClient> enrollmentClientProvider)
            : base(baseServices)
        {
            this.enrollmentClientProvider = enrollmentClientProvider ?? throw new ArgumentNullException(nameof(enrollmentClientProvider));
            this.enrollFingerprintWizard = enrollFingerprintWizard ?? throw new ArgumentNullException(nameof(enrollFingerprintWizard));
        }

        /// <summary>
        /// False while the scan page is being opened, so a second tap does not start it twice.
        /// </summary>
        public bool CanContinue
        {
            get => this.canContinue;
            private set => this.SetProperty(ref this.canContinue, value);
        }

        /// <summary>
        /// The enrollment wizard and the finger choice hand the data of the finger to enroll to
        /// this page; the fingerprint wizard starts with it.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.TryGetValue("EnrollmentData", out FingerEnrollmentData enrollmentData))
            {
                this.enrollFingerprintWizard.StartEnrollment(enrollmentData);
            }
        }

        internal override async Task GoForwardAsync(object payload)
        {
            this.CanContinue = false;
            try
            {
                // The enrollment is initialized for the chosen finger: the access property id goes
                // to the wizard, the session and notification connection to the scan page.
                var data = this.enrollFingerprintWizard.FingerPrintEnrollmentData;
                var init = await this.enrollmentClientProvider.ServiceClient.InitEnrollmentAsync(new InitEnrollmentRequestDTO
                {
                    UserId = data.UserId,
                    FingerId = data.Finger,
                    IsReEnrollment = data.IsReEnrollment,
                }).ConfigureAwait(true);
                this.enrollFingerprintWizard.AccessPropertyId = init.AccessPropertyId;

                // The wizard decides the next step, and this page only navigates to the result.
                WizardNavigationResult result = this.enrollFingerprintWizard.StartScanFingerprint();
                var parameters = new NavigationParameters
                {
                    { "SessionId", 0 },
                    { "NotificationConnectionInfo", init.NotificationConnectionInfo },
                };
                await this.NavigationService.NavigateAsync(result.NavigationUrl, parameters).ConfigureAwait(true);
            }
            finally
            {
                this.CanContinue = true;
            }
        }
    }
}
