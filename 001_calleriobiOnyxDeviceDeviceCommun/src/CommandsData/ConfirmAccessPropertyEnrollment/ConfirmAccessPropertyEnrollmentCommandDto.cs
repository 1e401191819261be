/*
 * Command sending confAPEnrollResult. Its parameter type is fixed to
 * ConfirmAccessPropertyEnrollmentParamsDto through the generic argument of the base class, so no
 * params member is declared here.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.ConfirmAccessPropertyEnrollment
{
    [ExcludeFromCodeCoverage]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ConfirmAccessPropertyEnrollmentCommandDto : BaseCommandDto<ConfirmAccessPropertyEnrollmentParamsDto>
    {
        public override string Method => "confAPEnrollResult";
    }
}
