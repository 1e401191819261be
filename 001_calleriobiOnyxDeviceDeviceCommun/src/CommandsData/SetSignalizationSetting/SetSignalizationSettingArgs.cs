/*
 * Holds a signaling state and a brightness percentage, both set through the constructor; IsValid
 * accepts 0 through 100, so 100 passes and 101 fails.
 */
using callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSignalizationSetting;

public class SetSignalizationSettingArgs
{
    public SignalingState State { get; set; }
    public uint BrightnessInPercent { get; set; }

    public SetSignalizationSettingArgs(SignalingState state, uint brightnessInPercent)
    {
        State = state;
        BrightnessInPercent = brightnessInPercent;
    }

    public bool IsValid()
    {
        return BrightnessInPercent >= 0 && BrightnessInPercent <= 100;
    }
}
