/*
 * Validates a request to move a device to an access point: both ids must be present, and the
 * category must be a defined enum value.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class MoveDeviceToAccessPointDTOValidator : AbstractValidator<MoveDeviceToAccessPointDTO>
    {
        public MoveDeviceToAccessPointDTOValidator()
        {
            CascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.AccessPointId).NotNull();
            RuleFor(dto => dto.DeviceId).NotNull();
            // Catches integers cast to the enum that match no named member.
            RuleFor(dto => dto.DeviceCategoryForAssignment).IsInEnum();
        }

    }
}
