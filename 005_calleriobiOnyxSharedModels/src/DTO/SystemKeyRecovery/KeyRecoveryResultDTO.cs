using System;
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery
{
    /// <summary>
    /// Result after voting for system key recovery
    /// </summary>
    [TypewriterEnabled]
    public class KeyRecoveryResultDTO
    {
        /// <summary>
        /// Id of the affected system
        /// </summary>
        public Guid SystemId { get; set; }


        /// <summary>
        /// Result of results of existing votes
        /// </summary>
        public KeyRecoveryResultStatus Status { get; set; }


        /// <summary>
        /// Encrypted system keys, which was encrypted by approving administrator
        /// </summary>
        public List<InvitationSystemKeyDTO> EncryptedSysKeys { get; set; }


        /// <summary>
        /// Creates a string formatted: "{SystemId={SysId}, Status={Status}}"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only SystemId and Status are printed, so the encrypted keys never reach a log line
            // through this method.
            return "{" + $"{nameof(SystemId)}={SystemId}, {nameof(Status)}={Status}" + "}";
        }
    }


    /// <summary>
    /// Validator for <see cref="KeyRecoveryResultDTO"/>
    /// </summary>
    public class KeyRecoveryResultDTOValidator : AbstractValidator<KeyRecoveryResultDTO>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public KeyRecoveryResultDTOValidator()
        {
            // With Stop, the first failing check on a property ends that property's checks, so a
            // null list is reported once and not also run through the element rules.
            CascadeMode = CascadeMode.Stop;

            // NotNull can never fail on a Guid value type; NotEmpty is the check that rejects
            // Guid.Empty.
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();

            // Rejects integer values sent over the wire that match no declared member of the
            // status enum.
            RuleFor(dto => dto.Status).IsInEnum();

            RuleFor(dto => dto.EncryptedSysKeys).NotNull();
            // Each key is checked for null before its own validator runs; an empty list passes
            // both rules.
            RuleForEach(dto => dto.EncryptedSysKeys).NotNull().SetValidator(new InvitationSystemKeyDTOValidator());
        }
    }
}
