/*
 * Holds one device's id, name, type, connection-change state and in-range flag, all set by the
 * constructor; only the name can be changed afterwards.
 */
using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Mobile.Views.Device.ChangeDeviceConnection
{
    public class ChangeDeviceViewModel
    {
        public string Id { get; private set; }
        public string Name { get; set; }

        public DeviceTypeEnum DeviceType { get; private set; }
        public ConnectionChangeStateEnum ConnectionChangeState { get; private set; }
        /// <summary>
        /// Only the constructor sets this, so a change in range needs a new instance.
        /// </summary>
        public bool InRange { get; private set; }

        public ChangeDeviceViewModel(string id, string name, DeviceTypeEnum deviceTypeEnum, ConnectionChangeStateEnum connectionChangeStateEnum, bool inRange)
        {
            Id = id;
            Name = name;
            DeviceType = deviceTypeEnum;
            ConnectionChangeState = connectionChangeStateEnum;
            InRange = inRange;
        }
    }
}
