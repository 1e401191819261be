/*
 * Requires a non-empty user id, a non-empty name and a defined role.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class TimeScheduleUserAssignmentDTOValidator : AbstractValidator<TimeScheduleUserAssignmentDTO>
    {
        public TimeScheduleUserAssignmentDTOValidator()
        {
            CascadeMode = CascadeMode.Stop;

            // Unless skips the check for any non-default id, so this rule fails only on
            // Guid.Empty.
            RuleFor(dto => dto.UserId).NotEmpty().Unless(dto => dto.UserId != default);

            RuleFor(dto => dto.Name).NotEmpty();

            RuleFor(dto => dto.UserRole).IsInEnum();
        }
    }
}
