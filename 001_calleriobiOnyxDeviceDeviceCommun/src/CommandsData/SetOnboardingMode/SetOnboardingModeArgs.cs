/*
 * Holds an OnboardingMode value, matching the OnMode field of the internal Params.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;

public class SetOnboardingModeArgs
{
    public OnboardingMode OnMode { get; set; }
}
