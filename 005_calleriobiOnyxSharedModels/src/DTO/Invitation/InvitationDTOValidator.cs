/*
 * Checks an InvitationDTO with FluentValidation rules: required ids, an email format, valid enum
 * values, a lower bound on timestamps, and non-null Permissions and EncryptedSysKeys lists whose
 * elements are each checked by their own validators. CascadeMode.Stop ends each rule chain at its
 * first failing check.
 */
using FluentValidation;
using System;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Shared.Models.DTO.Invitation
{
    public class InvitationDTOValidator : AbstractValidator<InvitationDTO>
    {
        public InvitationDTOValidator()
        {
            //validate data types of the object properties
            //see https://fluentvalidation.net/built-in-validators for further infos
            //see https://fluentvalidation.net/error-codes for predefined error messages
            CascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.Id).NotNull().NotEmpty();
            RuleFor(dto => dto.Timestamp).NotNull().GreaterThan(new DateTime(2021, 08, 20));
            RuleFor(dto => dto.InvitedEmail).EmailAddress();
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
            RuleFor(dto => dto.Status).IsInEnum();
            RuleFor(dto => dto.InvitedUserRole).IsInEnum();
            RuleFor(dto => dto.Permissions).NotNull();
            // A null element fails NotNull and, because of the Stop cascade, never reaches the
            // nested validator.
            RuleForEach(dto => dto.Permissions).NotNull().SetValidator(new UserPermissionDTOValidator());
            // The start and end timestamps are checked only when exactly one of them is set; when
            // both or neither are set, no rule here applies to them.
            When(dto => dto.StartTimestampUtc != null && dto.EndTimestampUtc == null, () =>
            {
                RuleFor(dto => dto.StartTimestampUtc).NotNull().GreaterThan(new DateTime(2021, 08, 20));
            });
            When(dto => dto.StartTimestampUtc == null && dto.EndTimestampUtc != null, () =>
            {
                RuleFor(dto => dto.EndTimestampUtc).NotNull().GreaterThan(new DateTime(2021, 08, 20));
            });
            RuleFor(dto => dto.EncryptedSysKeys).NotNull();
            RuleForEach(dto => dto.EncryptedSysKeys).NotNull().SetValidator(new InvitationSystemKeyDTOValidator());
        }
    }
}
