/*
 * Validates an invitation acceptance result, including each of its encrypted system keys, with the
 * key validator.
 */
using FluentValidation;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.Invitation
{
    public class AcceptInvitationResultDTOValidator : AbstractValidator<AcceptInvitationResultDTO>
    {
        public AcceptInvitationResultDTOValidator()
        {
            // Each rule stops at its first failing check, so a failed check does not add more
            // errors for the same property.
            CascadeMode = CascadeMode.Stop;
            // NotEmpty rejects Guid.Empty, the value a Guid has when it was never set.
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
            RuleFor(dto => dto.AcceptanceStatus).IsInEnum();
            // A null list is rejected here, because the per-element rule below has nothing to
            // check when the list is null.
            RuleFor(dto => dto.EncryptedSysKeys).NotNull();
            RuleForEach(dto => dto.EncryptedSysKeys).NotNull().SetValidator(new InvitationSystemKeyDTOValidator());
        }
    }
}
