/*
 * Holds a device's name, id, current version and desired version as bindable strings for an update
 * view, with each setter raising PropertyChanged through SetProperty only when the value changes.
 */
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    public class DeviceUpdateViewModel : BindableBase
    {
        private string deviceName;
        public string DeviceName
        {
            get => deviceName;
            set => SetProperty(ref deviceName, value);
        }

        private string deviceId;
        public string DeviceId
        {
            get => deviceId;
            set => SetProperty(ref deviceId, value);
        }

        private string currentVersion;
        public string CurrentVersion
        {
            get => currentVersion;
            set => SetProperty(ref currentVersion, value);
        }

        private string desiredVersion;
        public string DesiredVersion
        {
            get => desiredVersion;
            set => SetProperty(ref desiredVersion, value);
        }

        public DeviceUpdateViewModel(string deviceName, string deviceId, string currentVersion, string desiredVersion)
        {
            // Three values are written straight to their backing fields and raise no notification,
            // while DeviceId goes through its property setter, so it alone can raise
            // PropertyChanged during construction.
            this.deviceName = deviceName;
            DeviceId = deviceId;
            this.currentVersion = currentVersion;
            this.desiredVersion = desiredVersion;
        }
    }
}
