/*
 * Parameterless command sending getLocalUpdateState; the method name lacks the Mode wording found
 * in the class name.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;

[ExcludeFromCodeCoverage]
internal sealed class GetLocalModeUpdateStateCommandDto : BaseCommandDto
{
    public override string Method => "getLocalUpdateState";
}
