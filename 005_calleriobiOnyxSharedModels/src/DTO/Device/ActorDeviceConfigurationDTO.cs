/*
 * Carries an actor device's relay count and validates it with FluentValidation.
 */
using FluentValidation;
using Newtonsoft.Json;
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class ActorDeviceConfigurationDTO
    {
        public int RelayCount { get; set; }

        public override string ToString()
        {
            // Doubled braces are literals, so three relays prints {RelayCount=3}.
            return  $"{{{nameof(RelayCount)}={RelayCount}}}";
        }
    }

    public class ActorDeviceConfigurationDTOValidator : AbstractValidator<ActorDeviceConfigurationDTO>
    {
        public ActorDeviceConfigurationDTOValidator()
        {
            // Zero relays passes; only a negative count fails.
            RuleFor(dto => dto.RelayCount)
                .GreaterThanOrEqualTo(0);
        }
    }
}
