using System;

using callerio.biOnyx.Mobile.Common.Wizard;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard
{
    /// <summary>
    /// Steps of enrolling a finger: scan, success, failure, retry and cancel; each call returns
    /// where to navigate next.
    /// </summary>
    public interface IEnrollFingerprintWizard
    {
        FingerEnrollmentData FingerPrintEnrollmentData { get; }

        Guid AccessPropertyId { get; set; }

        /// <summary>
        /// The highest progress shown so far, so the progress never moves backwards.
        /// </summary>
        double OldMaxPercentage { get; set; }

        bool HasEnrollmentAlreadyFinished { get; }

        WizardNavigationResult CancelEnrollment();

        WizardNavigationResult FailedEnrollment();

        WizardNavigationResult FingerPrintEnrolled();

        WizardNavigationResult FinishEnrollment();

        WizardNavigationResult RetryEnrollment();

        /// <summary>
        /// Starts enrolling the finger that the data names; the data stays for the later steps.
        /// </summary>
        WizardNavigationResult StartEnrollment(FingerEnrollmentData data);

        /// <summary>
        /// Leaves the enrollment hint for the fingerprint scan.
        /// </summary>
        WizardNavigationResult StartScanFingerprint();
    }
}
