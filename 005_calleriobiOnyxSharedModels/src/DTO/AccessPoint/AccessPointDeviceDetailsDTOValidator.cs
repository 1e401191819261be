/*
 * Validates an access point's device details entry by entry: every identification device and every
 * actor device must be non-null and pass the device overview validator.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint;

public class AccessPointDeviceDetailsDTOValidator : AbstractValidator<AccessPointDeviceDetailsDTO>
{
    public AccessPointDeviceDetailsDTOValidator() {
        // Continue keeps running the remaining rules after a failure, so both lists are reported
        // in one pass.
        CascadeMode = CascadeMode.Continue;
        RuleForEach(dto => dto.IdentificationDevices)
           .NotNull()
           .SetValidator(new DeviceAccessPointOverviewDTOValidator());
        RuleForEach(dto => dto.ActorDevices)
           .NotNull()
           .SetValidator(new DeviceAccessPointOverviewDTOValidator());
    }
}
