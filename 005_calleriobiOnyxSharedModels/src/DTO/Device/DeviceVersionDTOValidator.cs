/*
 * Rejects a DeviceVersionDTO if any element of FirmwareVersion is empty.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class DeviceVersionDTOValidator : AbstractValidator<DeviceVersionDTO>
    {
        public DeviceVersionDTOValidator()
        {
            // Each rule stops at its first failing check.
            CascadeMode = CascadeMode.Stop;
            RuleForEach(dto => dto.FirmwareVersion).NotEmpty();
        }
    }
}
