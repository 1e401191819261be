/*
 * Holds one system's backed-up key blob with its identifier and creation time, and validates it.
 * Callers can narrow the validator to one expected system before they validate.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    using global::System;

    using FluentValidation;

    using callerio.biOnyx.Shared.ValidationUtils;

    [Serializable]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class UserKeyBackupDTO
    {
        public Guid SystemId { get; set; }
        public string SystemKeyBlob { get; set; }
        public string KeyIdentifier { get; set; }
        public DateTime Created { get; set; }
    }

    public class UserKeyBackupDTOValidator : AbstractValidator<UserKeyBackupDTO>, ISystemIdValidatable
    {
        public UserKeyBackupDTOValidator()
        {
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
            RuleFor(dto => dto.SystemKeyBlob).NotEmpty();
            RuleFor(dto => dto.KeyIdentifier).NotEmpty();
            // Created must be later than a fixed cutoff, so a default DateTime value is rejected.
            RuleFor(dto => dto.Created).NotNull().GreaterThan(new DateTime(2021, 5, 1));
        }

        /// <summary>
        /// Adds a further rule, so it must be called before Validate. Each call adds a new rule and
        /// replaces nothing, so calls with two different ids would make every DTO fail.
        /// </summary>
        public void AddSystemIdValidation(Guid expectedSystemId)
        {
            RuleFor(dto => dto.SystemId).Equal(expectedSystemId);
        }
    }
}
