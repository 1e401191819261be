using JsonSubTypes;
using FluentValidation;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.Invitation
{
    [TypewriterEnabled]
    public class InvitationSystemKeyDTO
    {
        public string EncryptedSystemKey { get; set; }
        public string EncryptedDek { get; set; }
        public string DeviceId { get; set; }
    }
    /// <summary>
    /// Only EncryptedSystemKey is required; EncryptedDek and DeviceId pass this validator even when
    /// null or empty.
    /// </summary>
    public class InvitationSystemKeyDTOValidator : AbstractValidator<InvitationSystemKeyDTO>
    {
        public InvitationSystemKeyDTOValidator()
        {
            //validate data types of the object properties
            //see https://fluentvalidation.net/built-in-validators for further infos
            //see https://fluentvalidation.net/error-codes for predefined error messages

            RuleFor(dto => dto.EncryptedSystemKey).NotNull().NotEmpty();
        }
    }
}
