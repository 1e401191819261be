/*
 * Accepts a SynchronizationDTO only when its SynchronizationState is a defined member of its enum
 * type.
 */
using FluentValidation;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class SynchronizationDTOValidator : AbstractValidator<SynchronizationDTO>
    {
        /// <summary>
        /// IsInEnum fails for undefined numbers cast to the enum.
        /// </summary>
        public SynchronizationDTOValidator() =>
            RuleFor(dto => dto.SynchronizationState).IsInEnum();
    }
}
