namespace callerio.biOnyx.Mobile.Common
{
    /// <summary>
    /// What has been onboarded so far in the current onboarding: a fingerprint device, a
    /// controller, one after the other, or a combined device. The success page shows its image
    /// from it.
    /// </summary>
    public enum OnboardingState
    {
        Unknown,
        Fingerprint,
        Controller,
        FingerprintAfterController,
        ControllerAfterFingerprint,
        Combi,
        DLineCombi,
        Gateway,
    }
}
