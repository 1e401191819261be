using System;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery
{
    /// <summary>
    ///     KeyRecoveryResponseDTO DTO
    /// </summary>
    [TypewriterEnabled]
    public class KeyRecoveryResponseDTO
    {
        /// <summary>
        ///     .ctor
        /// </summary>
        public KeyRecoveryResponseDTO()
        {
        }

        /// <summary> <see cref="KeyRecoveryDTO.RequestId" /></summary>
        public Guid RecoveryId { get; set; }

        /// <summary> <see cref="KeyRecoveryDTO.SystemId" /></summary>
        public Guid SystemId { get; set; }

        /// <summary> <see cref="KeyRecoveryDTO.SystemAdminUserId" /></summary>
        public Guid SystemAdminUserId { get; set; }

        /// <summary> <see cref="KeyRecoveryDTO.AdminUserId" /></summary>
        public Guid AdminUserId { get; set; }

        /// <summary> <see cref="InvitationSystemKeyDTO" /> collection </summary>
        public List<InvitationSystemKeyDTO> EncryptedSysKeys { get; set; }
    }

    /// <summary>
    ///     Key Recovery Response DTO Validator
    /// </summary>
    public class KeyRecoveryResponseDTOValidator : AbstractValidator<KeyRecoveryResponseDTO>
    {
        /// <summary> .ctor</summary>
        public KeyRecoveryResponseDTOValidator()
        {
            // Stop also keeps RuleForEach from running the nested validator on an element that
            // failed NotNull.
            CascadeMode = CascadeMode.Stop;
            // RecoveryId carries the value of the request's RequestId, as the doc comment's
            // reference shows.
            RuleFor(dto => dto.RecoveryId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemAdminUserId).NotNull().NotEmpty();
            RuleFor(dto => dto.AdminUserId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
            // A null list fails here, but an empty list passes, so a response with zero keys is
            // valid.
            RuleFor(dto => dto.EncryptedSysKeys).NotNull();
            // Each element must be non-null and then pass the key validator; failures are reported
            // per index.
            RuleForEach(dto => dto.EncryptedSysKeys).NotNull().SetValidator(new InvitationSystemKeyDTOValidator());
        }
    }
}
