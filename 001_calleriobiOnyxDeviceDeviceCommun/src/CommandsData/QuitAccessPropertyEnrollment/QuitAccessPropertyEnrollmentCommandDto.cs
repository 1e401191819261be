/*
 * Sends "quitAPEnroll", taking its params type from the generic base as
 * QuitAccessPropertyEnrollmentParamsDto.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.QuitAccessPropertyEnrollment;

public sealed class QuitAccessPropertyEnrollmentCommandDto
    : BaseCommandDto<QuitAccessPropertyEnrollmentParamsDto>
{
    public override string Method => "quitAPEnroll";
}
