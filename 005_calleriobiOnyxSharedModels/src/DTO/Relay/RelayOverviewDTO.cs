using callerio.biOnyx.Shared.Device;
using FluentValidation;
using System;

namespace callerio.biOnyx.Shared.Models.DTO.Relay
{
    /// <summary>
    /// DTO that describes a relay that is available in a system.
    /// Best method would be actually to check the device api for device status but we don't have the actor willingly available.
    /// </summary>
    [Serializable]
    public class RelayOverviewDTO
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RelayOverviewDTO()
        {
        }


        /// <summary>
        /// DB id of relay
        /// </summary>
        public int Id { get; set; }


        /// <summary>
        /// Actor FP Device member id or null, if relay is shared.
        /// </summary>
        public string ActorDeviceId { get; set; }


        /// <summary>
        /// Number of relay.
        /// </summary>
        public int Number { get; set; }
    }


    /// <summary>
    /// Validator class for RelayOverviewDTO
    /// </summary>
    public class RelayOverviewDTOValidator : AbstractValidator<RelayOverviewDTO>
    {
        /// <summary>
        /// Validation rules for RelayOverviewDTO
        /// </summary>
        public RelayOverviewDTOValidator()
        {
            // A null ActorDeviceId marks a shared relay, so what passes depends on how
            // DeviceSerialnumber.IsValid treats null with the second argument set to false.
            RuleFor(dto => dto.ActorDeviceId).Must(sn => DeviceSerialnumber.IsValid(sn, false));
            // Relay number 0 is accepted, and only negative numbers are rejected.
            RuleFor(dto => dto.Number).GreaterThanOrEqualTo(0);
        }
    }
}
