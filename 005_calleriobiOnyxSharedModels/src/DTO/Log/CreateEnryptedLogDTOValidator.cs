/*
 * Validates an encrypted log upload by checking the device id format, the log type and that the
 * payload is valid base64.
 */
using System;

using callerio.biOnyx.Shared.Device;

using callerio.biOnyx.Shared.ValidationUtils;

using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Log
{
    /// <summary>
    /// No cascade mode is set, so every rule runs and all failures are reported together.
    /// </summary>
    public class CreateEnryptedLogDTOValidator : AbstractValidator<CreateEnryptedLogDTO>
    {
        public CreateEnryptedLogDTOValidator()
        {
            RuleFor(dto => dto.DeviceId)
                .Must(sn => DeviceSerialnumber.IsValid(sn, false));
            RuleFor(dto => dto.Type)
                .IsInEnum();
            RuleFor(dto => dto.EncryptedLog)
                .Must(encLog => Base64ValidationTools.IsBase64String(encLog))
                .WithMessage("EncryptedLog is not a valid base64 string");
        }
    }
}
