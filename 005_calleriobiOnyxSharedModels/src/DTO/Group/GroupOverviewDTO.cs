/*
 * A user group's id and name for lists, plus a FluentValidation validator requiring a name.
 */
using FluentValidation;
namespace callerio.biOnyx.Shared.Models.DTO.Group
{
    /// <summary>
    /// A user group as lists show it.
    /// </summary>
    [TypewriterEnabled]
    public class GroupOverviewDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class GroupOverviewDTOValidator : AbstractValidator<GroupOverviewDTO>
    {
        public GroupOverviewDTOValidator()
        {
            // NotEmpty also rejects null and whitespace-only names.
            RuleFor(dto => dto.Name).NotEmpty();
        }
    }
}
