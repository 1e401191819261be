/*
 * Requires a SendDirectMessageToDeviceDTO to name a method and carry a payload before it is
 * accepted.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class SendDirectMessageToDeviceDTOValidator : AbstractValidator<SendDirectMessageToDeviceDTO>
    {
        public SendDirectMessageToDeviceDTOValidator()
        {
            RuleFor(dto => dto.Method).NotEmpty();
            RuleFor(dto => dto.Payload).NotEmpty();
        }
    }
}
