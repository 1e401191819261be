/*
 * Groups one category's device view models in an observable collection, so a list can bind each
 * group together with its title. Switching edit mode sets the group's flag and the IsEnabled of
 * every device the group holds at that moment.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AccessPointIdentificationDevice
{
    /// <summary>
    /// The identification devices of one category assigned to an access point, with a title and
    /// an edit mode in which each device can be removed.
    /// </summary>
    public class AccessPointIdentificationDeviceGroupViewModel : ObservableCollection<AccessPointIdentificationDeviceViewModel>
    {
        private bool isEditModeActive;

        public string Title { get; }

        public DeviceCategoryEnum DeviceType { get; }

        public bool IsEditModeActive
        {
            get => isEditModeActive;
            // Private: change it through EditDevices or DoneEditDevices, so that the devices'
            // IsEnabled follows it.
            private set
            {
                // ObservableCollection offers no SetProperty, so the change check and the event
                // are written out by hand.
                if (isEditModeActive == value)
                {
                    return;
                }

                isEditModeActive = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEditModeActive)));
            }
        }

        /// <summary>
        /// The base constructor copies the devices into the collection. Edit mode starts off, but
        /// each device keeps its own IsEnabled.
        /// </summary>
        public AccessPointIdentificationDeviceGroupViewModel(string title, DeviceCategoryEnum deviceType, IEnumerable<AccessPointIdentificationDeviceViewModel> devices)
            : base(devices)
        {
            Title = title;
            DeviceType = deviceType;
        }

        public void EditDevices() => SetEditMode(true);

        public void DoneEditDevices() => SetEditMode(false);

        private void SetEditMode(bool active)
        {
            IsEditModeActive = active;
            // The loop runs even when the flag did not change, so it re-applies the flag to each
            // device. Devices added later are not updated.
            foreach (var device in this)
            {
                device.IsEnabled = active;
            }
        }
    }
}
