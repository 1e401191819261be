/*
 * Drives the fingerprint enrollment pages and keeps the state they share between steps.
 * StartEnrollment stores the data and opens the hint page, and StartScanFingerprint opens the scan
 * page. FingerPrintEnrolled or FailedEnrollment then mark the run finished and open the success or
 * failed page. RetryEnrollment clears the flags but keeps the data, and goes back to the hint
 * page. CancelEnrollment and FinishEnrollment choose the return page from
 * FingerPrintEnrollmentData and then call Reset, which clears all state for the next run.
 */
using System;

using callerio.biOnyx.Mobile.Common.Wizard;

using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard
{
    /// <summary>
    /// This wizard controls the enrollment of a new finger
    /// </summary>
    public class EnrollFingerprintWizard : IEnrollFingerprintWizard
    {

        /// <summary>
        /// This flag is set by the first HasScanFingerprintAlreadyStarted call. StartEnrollment,
        /// RetryEnrollment and Reset clear it.
        /// </summary>
        private bool hasFingerprintScanStarted;


        public FingerEnrollmentData FingerPrintEnrollmentData { get; set; }

        public Guid AccessPropertyId { get; set; }

        public double OldMaxPercentage { get; set; }

        /// <summary>
        /// Success and failure leave this true. Cancel sets it, but its closing Reset puts it back
        /// to false.
        /// </summary>
        public bool HasEnrollmentAlreadyFinished { get; private set; } = false;


        public WizardNavigationResult CancelEnrollment()
        {
            this.HasEnrollmentAlreadyFinished = true;

            var navigationParameters = new NavigationParameters();

            string navigationPath = "/DashboardMainPage?selectedTab=UserOverviewPage";

            // With no enrollment data, the result is the user overview tab with an empty parameter
            // set.
            if (this.FingerPrintEnrollmentData != null)
            {

                // An existing user goes back to the fingerprint overview with modification
                // allowed. AssignFunction is passed on to that page.
                if (this.FingerPrintEnrollmentData.IsNewUser == false)
                { 
                    navigationParameters.Add("SelectedUserId", this.FingerPrintEnrollmentData.UserId);
                    navigationParameters.Add("AllowModification", true);
                    navigationParameters.Add("AllowModificationFunction", this.FingerPrintEnrollmentData.AssignFunction);

                    navigationPath = "FingerPrintOverviewPage";
                }
                else if (this.FingerPrintEnrollmentData.UserId != Guid.Empty)
                {
                    navigationParameters.Add("SelectedUserId", this.FingerPrintEnrollmentData.UserId);
                    navigationParameters.Add("BackNavigationPath", "/DashboardMainPage?selectedTab=UserOverviewPage");

                    navigationPath = "UserDetailPage";
                }
            }

            // Reset nulls FingerPrintEnrollmentData, so it must run after the parameters are read
            // from it.
            this.Reset();
            return new WizardNavigationResult(navigationPath, navigationParameters);
        }


        public WizardNavigationResult FailedEnrollment()
        {
            this.HasEnrollmentAlreadyFinished = true;

            var navigationResult = new WizardNavigationResult("EnrollFingerprintFailedPage", null);
            return navigationResult;
        }


        public WizardNavigationResult FingerPrintEnrolled()
        {
            this.HasEnrollmentAlreadyFinished = true;

            var navigationResult = new WizardNavigationResult("EnrollFingerprintSuccessPage", null);
            return navigationResult;
        }


        public WizardNavigationResult FinishEnrollment()
        {
            var navigationParameters = new NavigationParameters();
            string navigationPath = "/DashboardMainPage?selectedTab=UserOverviewPage";

            // Only an explicit ReturnToUserDetails request leads to the user details page. Null
            // data or a false flag both go to the dashboard tab.
            if (this.FingerPrintEnrollmentData != null && this.FingerPrintEnrollmentData.ReturnToUserDetails)
            {                
                navigationParameters.Add("SelectedUserId", this.FingerPrintEnrollmentData.UserId);
                navigationParameters.Add("BackNavigationPath", "/DashboardMainPage?selectedTab=UserOverviewPage");

                navigationPath = "UserDetailPage";
            }

            this.Reset();
            return new WizardNavigationResult(navigationPath, navigationParameters);
        }

        /// <summary>
        /// Test-and-set: the first call after a start or retry returns false and marks the scan as
        /// started. Every later call returns true. A page can use this to begin scanning only once.
        /// </summary>
        public bool HasScanFingerprintAlreadyStarted()
        {
            if (!this.hasFingerprintScanStarted)
            {
                this.hasFingerprintScanStarted = true;
                return false;
            }

            return true;
        }


        public WizardNavigationResult StartEnrollment(FingerEnrollmentData data)
        {
            // A null argument throws before the flags are cleared.
            this.FingerPrintEnrollmentData = data ?? throw new ArgumentNullException(nameof(data));
            
            this.hasFingerprintScanStarted = false;
            this.HasEnrollmentAlreadyFinished = false;

            var navigationResult = new WizardNavigationResult("EnrollmentHintPage", null);
            return navigationResult;
        }

        public WizardNavigationResult RetryEnrollment()
        {
            // The current FingerPrintEnrollmentData and AccessPropertyId stay in place for the
            // next attempt.
            this.hasFingerprintScanStarted = false;
            this.HasEnrollmentAlreadyFinished = false;

            var navigationResult = new WizardNavigationResult("EnrollmentHintPage", null);
            return navigationResult;
        }

        public WizardNavigationResult StartScanFingerprint()
        {
            var navigationResult =  new WizardNavigationResult("EnrollFingerprintPage", null);
            return navigationResult;
        }


        /// <summary>
        /// Returns every piece of state to its default, including the AccessPropertyId and
        /// OldMaxPercentage that callers set.
        /// </summary>
        private void Reset()
        {
            this.HasEnrollmentAlreadyFinished = false;
            this.hasFingerprintScanStarted = false;

            this.FingerPrintEnrollmentData = null;

            this.AccessPropertyId = Guid.Empty;
            this.OldMaxPercentage = 0.0;
        }
    }

}
