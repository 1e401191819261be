/*
 * Sends "setOnboardingMode" with Params under "params", whose only field is the "onmode" value.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;

internal sealed class SetOnboardingModeCommandDto : BaseCommandDto
{
    public override string Method => "setOnboardingMode";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
