/*
 * Validates each DeviceSynchronizationStates entry of a SystemSynchronizationStateDTO through the
 * per-device validator.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class SystemSynchronizationStateDTOValidator : AbstractValidator<SystemSynchronizationStateDTO>
    {
        public SystemSynchronizationStateDTOValidator()
        {
            // Stop means a null entry reports only the NotNull failure, and the nested validator
            // is not run on it.
            CascadeMode = CascadeMode.Stop;
            RuleForEach(dto => dto.DeviceSynchronizationStates)
                .NotNull()
                .SetValidator(new DeviceSynchronizationStateDTOValidator());
        }
    }
}
