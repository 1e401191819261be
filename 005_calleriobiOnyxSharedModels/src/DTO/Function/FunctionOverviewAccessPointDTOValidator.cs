/*
 * Reuses the function overview rules via Include, then requires a non-null access point collection
 * in which each element is non-null and valid.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Function;

public class FunctionOverviewAccessPointDTOValidator : AbstractValidator<FunctionOverviewAccessPointDTO>
{
    public FunctionOverviewAccessPointDTOValidator()
    {
        Include(new FunctionOverviewDTOValidator());
        // Stop ends a rule at its first failure, so a null element never reaches SetValidator.
        CascadeMode = CascadeMode.Stop;

        RuleFor(dto => dto.AccessPoints).NotNull();
        RuleForEach(dto => dto.AccessPoints).NotNull().SetValidator(new AccessPointOverviewDTOValidator());
    }
}
