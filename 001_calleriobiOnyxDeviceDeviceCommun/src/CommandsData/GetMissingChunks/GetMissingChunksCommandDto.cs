/*
 * Parameterless command that sends only the method name getMissingChunks.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetMissingChunks;

[ExcludeFromCodeCoverage]
internal sealed class GetMissingChunksCommandDto : BaseCommandDto
{
    public override string Method => "getMissingChunks";
}
