using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery
{
    /// <summary>
    ///     Key Recovery DTO
    /// </summary>
    [TypewriterEnabled]
    public class KeyRecoveryDTO
    {
        /// <summary>
        ///     .ctor
        /// </summary>
        public KeyRecoveryDTO()
        {
        }

        /// <summary>
        ///     .ctor
        /// </summary>
        public KeyRecoveryDTO(Guid systemId, Guid systemAdminUserId, Guid adminUserId, Guid requestId,
            KeyRecoveryStatusEnum status)
        {
            // Assignments are independent, so their order does not matter; Status is taken as
            // given and not validated.
            SystemAdminUserId = systemAdminUserId;
            RequestId = requestId;
            SystemId = systemId;
            AdminUserId = adminUserId;
            Status = status;
        }

        /// <summary>
        ///     Request ID
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        ///     System ID
        /// </summary>
        public Guid SystemId { get; set; }

        /// <summary>
        ///     System Admin User ID
        /// </summary>
        public Guid SystemAdminUserId { get; set; }


        /// <summary>
        ///     User Admin User ID
        /// </summary>
        public Guid AdminUserId { get; set; }

        /// <summary>
        ///     Status
        /// </summary>
        public KeyRecoveryStatusEnum Status { get; set; }
    }

    /// <summary>
    ///     <see cref="KeyRecoveryDTO" /> DTO Validator
    /// </summary>
    public class KeyRecoveryDTOValidator : AbstractValidator<KeyRecoveryDTO>
    {
        /// <summary>
        ///     .ctor
        /// </summary>
        public KeyRecoveryDTOValidator()
        {
            // With Stop, each property reports at most one failure; rules for other properties
            // still run.
            CascadeMode = CascadeMode.Stop;
            // NotNull never fails on a Guid; NotEmpty does the real check by rejecting Guid.Empty.
            RuleFor(dto => dto.RequestId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemAdminUserId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
            // AdminUserId is required here, unlike on the completion request, which carries no
            // such field.
            RuleFor(dto => dto.AdminUserId).NotNull().NotEmpty();
        }
    }
}
