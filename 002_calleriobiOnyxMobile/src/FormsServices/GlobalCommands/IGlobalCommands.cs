/*
 * Exposes one settable command adapter that any holder can replace.
 */
using callerio.biOnyx.Mobile.Common.Commands;

namespace callerio.biOnyx.Mobile.FormsServices.GlobalCommands
{
    public interface IGlobalCommands
    {
        ICommandAdapter DeviceOverviewSelectDeviceTypeSegmentCommand { get; set; }
    }

}
