/*
 * Rejects any Guid.Empty entry in AssignedUserIds; a null or empty list yields no per-item checks,
 * so it passes.
 */
using FluentValidation;


namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class AssignTimeWindowDTOValidator : AbstractValidator<AssignTimeScheduleDTO>
    {
        public AssignTimeWindowDTOValidator()
        {
            RuleForEach(x => x.AssignedUserIds)
                .NotEmpty()
                .WithMessage("User ID cannot be empty.");
        }
    }
}
