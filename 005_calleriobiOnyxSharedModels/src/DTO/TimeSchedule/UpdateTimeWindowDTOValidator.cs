/*
 * Checks an update: a nonzero window id, both times within 0 to 1440 minutes, and start not after
 * end.
 */
using System;
using FluentValidation;


namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class UpdateTimeWindowDTOValidator : AbstractValidator<UpdateTimeWindowDTO>
    {
        public UpdateTimeWindowDTOValidator()
        {
            // Unlike the create validator, Weekdays has no rule here, so a zero mask is accepted.
            RuleFor(x => x.TimeWindowId)
                .NotEmpty();

            RuleFor(x => x.Start)
                .InclusiveBetween((Int16)0, (Int16)1440);

            RuleFor(x => x.End)
                .InclusiveBetween((Int16)0, (Int16)1440);

            RuleFor(x => x.Start)
                .LessThanOrEqualTo(x => x.End);
            RuleFor(x => x.End)
                .GreaterThanOrEqualTo(x => x.Start);
        }
    }
}
