/*
 * Parameterless command whose method name finishLocalmodeOnboarding is spelled with a lower-case
 * m, unlike the class name.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.FinishOnboarding;

[ExcludeFromCodeCoverage]
[JsonObject(MemberSerialization.OptIn)]
internal sealed class FinishLocalModeOnboardingCommandDto : BaseCommandDto
{
    public override string Method => "finishLocalmodeOnboarding";
}
