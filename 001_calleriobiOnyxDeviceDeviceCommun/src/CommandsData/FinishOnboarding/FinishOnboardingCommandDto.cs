/*
 * Parameterless command sending finishOnboarding; its local-mode counterpart sits in the same
 * namespace under a different method name.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.FinishOnboarding;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
internal sealed class FinishOnboardingCommandDto : BaseCommandDto
{
    public override string Method => "finishOnboarding";
}
