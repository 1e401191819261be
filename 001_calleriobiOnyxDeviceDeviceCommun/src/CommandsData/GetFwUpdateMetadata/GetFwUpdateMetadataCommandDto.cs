/*
 * Parameterless command that sends only the method name getFwUpdateMetadata.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetFwUpdateMetadata;

[ExcludeFromCodeCoverage]
internal sealed class GetFwUpdateMetadataCommandDto : BaseCommandDto
{
    public override string Method => "getFwUpdateMetadata";
}
