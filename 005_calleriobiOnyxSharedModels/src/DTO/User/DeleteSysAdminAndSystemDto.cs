/*
 * Carries the ids, email, language and display name of a system administrator tied to a system
 * deletion, plus a validator for it. The constructor sets the base rules; a caller that knows the
 * target system can then call AddSystemIdValidation to also pin SystemId to that value.
 */
using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [Serializable]
    public class DeleteSysAdminAndSystemDto
    {
        public Guid SysAdminUid { get; set; }

        public Guid SystemId { get; set; }

        public string SysAdminEmail { get; set; }
        public string Language { get; set; }
        public string SysAdminDisplayName { get; set; }

        public DeleteSysAdminAndSystemDto()
        {
        }

        public DeleteSysAdminAndSystemDto(Guid sysAdminUid, Guid systemId, string sysAdminEmail, string sysAdminDisplayName, string language)
        {
            SysAdminUid = sysAdminUid;
            SystemId = systemId;
            SysAdminEmail = sysAdminEmail;
            SysAdminDisplayName = sysAdminDisplayName;
            Language = language;
        }

        public override string ToString() => $"{{{nameof(SysAdminUid)}={SysAdminUid}, {nameof(SystemId)}={SystemId}, {nameof(SysAdminEmail)}={SysAdminEmail}, {nameof(SysAdminDisplayName)}={SysAdminDisplayName}, {nameof(Language)}={Language}}}";
    }
    
    public class DeleteSysAdminAndSystemDtoValidator : AbstractValidator<DeleteSysAdminAndSystemDto>, ValidationUtils.ISystemIdValidatable
    {
        public DeleteSysAdminAndSystemDtoValidator()
        {
            // NotEmpty rejects Guid.Empty, and the same holds for SystemId on the next line.
            RuleFor(dto => dto.SysAdminUid).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
            RuleFor(dto => dto.SysAdminEmail).EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible);
            // The value must be exactly two characters, but FluentValidation's length check lets a
            // null Language through.
            RuleFor(dto => dto.Language).Length(2);
            RuleFor(dto => dto.SysAdminDisplayName).NotEmpty();
        }
        
        /// <summary>
        /// Each call adds another rule instead of replacing one, so two calls with different ids
        /// make every SystemId fail; call it before Validate.
        /// </summary>
        public void AddSystemIdValidation(Guid expectedSystemId)
        {
            RuleFor(dto => dto.SystemId).Equal(expectedSystemId);
        }
    }
}
