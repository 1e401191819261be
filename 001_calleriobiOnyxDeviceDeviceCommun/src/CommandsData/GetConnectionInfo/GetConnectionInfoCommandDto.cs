/*
 * Parameterless command that sends only the method name getConnectionInfo, with no params member
 * declared.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;

[ExcludeFromCodeCoverage]
internal sealed class GetConnectionInfoCommandDto : BaseCommandDto
{
    public override string Method => "getConnectionInfo";
}
