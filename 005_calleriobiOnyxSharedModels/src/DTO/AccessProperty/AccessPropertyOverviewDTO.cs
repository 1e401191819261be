using FluentValidation;
namespace callerio.biOnyx.Shared.Models.DTO.AccessProperty
{
    /// <summary>
    /// How many access properties of one type a user has enrolled.
    /// </summary>
    [TypewriterEnabled]
    public class AccessPropertyOverviewDTO
    {
        public AccessPropertyTypeEnum Type { get; set; }
        public int EnrollmentCount { get; set; }
    }

    public class AccessPropertyOverviewDTOValidator : AbstractValidator<AccessPropertyOverviewDTO>
    {
        public AccessPropertyOverviewDTOValidator()
        {
            RuleFor(dto => dto.Type).IsInEnum();
            RuleFor(dto => dto.EnrollmentCount).GreaterThanOrEqualTo(0);
        }
    }
}
