/*
 * Validates a log overview row, including the user info when it is present.
 */
using System;

using callerio.biOnyx.Shared.Device;

using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.User;

using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Log
{
    public class LogOverviewDTOValidator : AbstractValidator<LogOverviewDTO>
    {
        public LogOverviewDTOValidator()
        {
            // The event time must be later than a fixed cutoff. NotNull always passes, because
            // DateTime is a value type.
            RuleFor(dto => dto.EventTime)
                .NotNull()
                .GreaterThan(new DateTime(2019, 3, 1));
            RuleFor(dto => dto.AccessPropertyType)
                .IsInEnum();
            // FluentValidation skips child validators for null values, so a missing UserInfo
            // passes.
            RuleFor(dto => dto.UserInfo)
                .SetValidator(new ShortUserInfoDTOValidator());
            RuleFor(dto => dto.AccessPointName)
                .NotEmpty();
            RuleFor(dto => dto.DeviceId)
                .Must(sn => DeviceSerialnumber.IsValid(sn, false));
        }
    }
}
