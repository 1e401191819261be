/*
 * Checks device information with FluentValidation: the type must be a defined enum value, and the
 * connected-device list must exist, with each entry checked by the short overview validator.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public class DeviceInformationDTOValidator : AbstractValidator<DeviceInformationDTO>
    {
        public DeviceInformationDTOValidator()
        {
            // Each rule stops at its first failure, so a null connected device is reported once
            // and never reaches the nested validator.
            CascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.Type).IsInEnum();

            RuleFor(dto => dto.ConnectedDevices).NotNull();
            RuleForEach(dto => dto.ConnectedDevices).NotNull().SetValidator(new DeviceOverviewShortDTOValidator());

            RuleForEach(dto => dto.FirmwareVersion).NotEmpty();
            RuleForEach(dto => dto.WLanIpAddress).NotEmpty();
            RuleForEach(dto => dto.WLanNetMask).NotEmpty();
            RuleForEach(dto => dto.WLanGateWay).NotEmpty();
            RuleForEach(dto => dto.WLanMac).NotEmpty();
            RuleForEach(dto => dto.BluetoothMac).NotEmpty();
            RuleForEach(dto => dto.AnonymDeviceId).NotEmpty();
        }
    }
}
