/*
 * Checks an access point overview: the name must be non-empty, and both status and access point
 * type must be defined enum members.
 */
using callerio.biOnyx.Shared.Models.IoT.Messages.Status;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint;

public class AccessPointOverviewDTOValidator : AbstractValidator<AccessPointOverviewDTO>
{
    public AccessPointOverviewDTOValidator() {
        RuleFor(dto => dto.Name).NotEmpty();
        // IsInEnum rejects a number cast into the enum that names no member.
        RuleFor(dto => dto.Status).IsInEnum();
        RuleFor(dto => dto.AccessPointType).IsInEnum();
    }
}
