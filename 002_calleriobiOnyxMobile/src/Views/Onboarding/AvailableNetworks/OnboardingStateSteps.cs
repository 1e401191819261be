namespace callerio.biOnyx.Mobile.Views.Onboarding.AvailableNetworks
{
    /// <summary>
    /// Names of the onboarding steps, logged with the step's trackable event.
    /// </summary>
    public enum OnboardingStateSteps
    {
        /// <summary>
        /// A Wi-Fi network was chosen from the networks the device found.
        /// </summary>
        SelectNetwork,
    }
}
