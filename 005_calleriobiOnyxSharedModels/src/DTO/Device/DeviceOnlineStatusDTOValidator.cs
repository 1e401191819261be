/*
 * Checks a device online status: the status must be a defined enum value, and the last heartbeat
 * time must be set and later than a fixed cutoff.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class DeviceOnlineStatusDTOValidator : AbstractValidator<DeviceOnlineStatusDTO>
    {
        public DeviceOnlineStatusDTOValidator()
        {
            CascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.Status).IsInEnum();
            RuleFor(dto => dto.LastHeartbeatReceivedUtc).NotNull().GreaterThan(new global::System.DateTime(2021, 8, 20));
        }
    }
}
