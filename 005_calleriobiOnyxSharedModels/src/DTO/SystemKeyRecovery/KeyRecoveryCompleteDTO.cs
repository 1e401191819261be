using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery
{
    /// <summary>
    ///     Complete Key Recovery Request DTO, send from admin
    /// </summary>
    [TypewriterEnabled]
    public class KeyRecoveryCompleteDTO
    {
        /// <summary>
        ///     .ctor
        /// </summary>
        public KeyRecoveryCompleteDTO()
        {
        }

        /// <summary> Request ID (MUST)</summary>
        public Guid RequestId { get; set; }

        /// <summary> System ID (MUST)</summary>
        public Guid SystemId { get; set; }

        /// <summary> System Admin User ID (MUST) </summary>
        public Guid SystemAdminUserId { get; set; }
    }

    /// <summary>
    ///     Complete Key Recovery DTO Validator
    /// </summary>
    public class KeyRecoveryCompleteDTOValidator : AbstractValidator<KeyRecoveryCompleteDTO>
    {
        /// <summary> .ctor</summary>
        public KeyRecoveryCompleteDTOValidator()
        {
            // Stop halts each rule chain at its first failure, so an empty Guid reports one error,
            // not two.
            CascadeMode = CascadeMode.Stop;
            // Guid is a value type, so NotNull always passes; NotEmpty is what rejects Guid.Empty.
            RuleFor(dto => dto.RequestId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemAdminUserId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
        }
    }
}
