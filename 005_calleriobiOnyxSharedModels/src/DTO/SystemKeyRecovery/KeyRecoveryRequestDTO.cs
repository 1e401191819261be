using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery
{
    /// <summary>
    ///     Request System Key Recovery
    /// </summary>
    [TypewriterEnabled]
    public class KeyRecoveryRequestDTO
    {
        /// <summary>
        ///     .ctor
        /// </summary>
        public KeyRecoveryRequestDTO()
        {
        }

        /// <summary>
        ///     .ctor
        /// </summary>
        public KeyRecoveryRequestDTO(Guid systemId, Guid systemAdminUserId, Guid AdminUserId)
        {
            // The parameter AdminUserId shares the property's name, so this. is needed; without it
            // the parameter would be assigned to itself.
            SystemAdminUserId = systemAdminUserId;
            this.AdminUserId = AdminUserId;
            SystemId = systemId;
        }

        /// <summary> System ID</summary>
        public Guid SystemId { get; set; }

        /// <summary> System Admin User ID</summary>
        public Guid SystemAdminUserId { get; set; }

        /// <summary> Admin User ID</summary>
        public Guid AdminUserId { get; set; }
    }

    /// <summary>
    ///     Key Recovery Request DTO Validator
    /// </summary>
    public class KeyRecoveryRequestDTOValidator : AbstractValidator<KeyRecoveryRequestDTO>
    {
        /// <summary> .ctor</summary>
        public KeyRecoveryRequestDTOValidator()
        {
            // Stop makes each chain end at its first failure, giving one message per empty Guid.
            CascadeMode = CascadeMode.Stop;
            // NotNull cannot fail on a Guid; NotEmpty rejects Guid.Empty for all three ids.
            RuleFor(dto => dto.AdminUserId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemAdminUserId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
        }
    }
}
