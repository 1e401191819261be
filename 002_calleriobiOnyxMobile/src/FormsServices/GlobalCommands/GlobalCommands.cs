using callerio.biOnyx.Mobile.Common.Commands;

namespace callerio.biOnyx.Mobile.FormsServices.GlobalCommands
{
    /// <summary>
    /// Global Commands, which can be used to update features in other ViewModels or to implement a further interaction with a specific behavior, that is not known in the other pages.
    /// </summary>
    public class GlobalCommands : IGlobalCommands
    {
        /// <summary>
        /// Gets or sets <see cref="ICommandAdapter"/> for segmented buttons at device list page.
        /// </summary>
        public ICommandAdapter DeviceOverviewSelectDeviceTypeSegmentCommand { get; set; }
    }
}
