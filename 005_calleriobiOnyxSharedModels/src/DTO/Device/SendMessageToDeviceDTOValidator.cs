/*
 * Requires a SendMessageToDeviceDTO to carry a channel and a payload.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class SendMessageToDeviceDTOValidator : AbstractValidator<SendMessageToDeviceDTO>
    {
        public SendMessageToDeviceDTOValidator()
        {
            // NotEmpty rejects a value equal to its type's default, which for a plain integer
            // Channel means 0.
            RuleFor(dto => dto.Channel).NotEmpty();
            RuleFor(dto => dto.Channel >= 0);
            RuleFor(dto => dto.Payload).NotEmpty();
        }
    }
}
