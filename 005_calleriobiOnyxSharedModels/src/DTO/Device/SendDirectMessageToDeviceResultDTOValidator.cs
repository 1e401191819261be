/*
 * Checks that a SendDirectMessageToDeviceResultDTO identifies its device and holds a query-message
 * response, reporting each missing property separately.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class SendDirectMessageToDeviceResultDTOValidator : AbstractValidator<SendDirectMessageToDeviceResultDTO>
    {
        public SendDirectMessageToDeviceResultDTOValidator()
        {
            RuleFor(dto => dto.DeviceId).NotEmpty();
            RuleFor(dto => dto.QueryMsgResponse).NotEmpty();
        }
    }
}
