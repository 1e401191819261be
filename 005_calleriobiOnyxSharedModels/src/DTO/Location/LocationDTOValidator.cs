/*
 * Checks a location's system id and name. It can also be given a further rule that ties the system
 * id to one expected system.
 */
using System;

using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Shared.ValidationUtils;

using FluentValidation;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.Location
{
    public class LocationDTOValidator : AbstractValidator<LocationDTO>, ISystemIdValidatable
    {
        public LocationDTOValidator()
        {
            // A missing SystemId is allowed, but a SystemId that is present must not be
            // Guid.Empty.
            RuleFor(dto => dto.SystemId)
                .NotEmpty()
                .Unless(dto => !dto.SystemId.HasValue);
            RuleFor(dto => dto.Name)
                .NotEmpty();
        }

        /// <summary>
        /// Call this before validating. Each call adds one more rule and nothing removes it, so one
        /// instance stays bound to that system id.
        /// </summary>
        public void AddSystemIdValidation(Guid expectedSystemId)
        {
            RuleFor(dto => dto.SystemId)
                .Equal(expectedSystemId);
        }
    }
}
