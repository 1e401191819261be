/*
 * Command getAPEnrollState asking for the enrollment progress of one access property and session;
 * parameters come from GetAccessPropertyEnrollmentStateParamsDto through the generic argument.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAccessPropertyEnrollmentState
{
    [ExcludeFromCodeCoverage]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class GetAccessPropertyEnrollmentStateCommandDto
        : BaseCommandDto<GetAccessPropertyEnrollmentStateParamsDto>
    {
        public override string Method => "getAPEnrollState";
    }
}
