/*
 * Checks a new time window: at least one weekday bit set, both times within a day, and start not
 * after end.
 */
using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public class CreateTimeWindowDTOValidator : AbstractValidator<CreateTimeWindowDTO>
    {
        public CreateTimeWindowDTOValidator()
        {
            RuleFor(x => x.Weekdays)
                .NotEmpty();

            // 1440 minutes is the midnight that ends the day, so End = 1440 covers the last
            // minute.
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
