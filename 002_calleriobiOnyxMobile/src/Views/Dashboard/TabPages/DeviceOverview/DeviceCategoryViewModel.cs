/*
 * Represents one selectable device category: a fixed name and enum value, plus a checked flag
 * whose changes notify bound views.
 */
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview
{
    public class DeviceCategoryViewModel : BindableBase
    {
        private bool isChecked;
        public bool IsChecked
        {
            get => isChecked;
            // SetProperty raises a change notification only when the value actually changes.
            set => SetProperty(ref isChecked, value);
        }

        public string Name { get; }
        public Shared.Models.DTO.Device.DeviceCategoryEnum DeviceCategory { get; }

        public DeviceCategoryViewModel(string name, Shared.Models.DTO.Device.DeviceCategoryEnum deviceCategory)
        {
            Name = name;
            DeviceCategory = deviceCategory;
        }
    }
}
