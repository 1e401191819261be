/*
 * Derives a combined status for a device chip from two bound inputs, its online status and its
 * system status. A change to either input recomputes the derived SystemStatus and then shows or
 * hides the chip element. The derived value is published to the binding source, so a view model
 * can read what the chip computed.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceStatusChip : Chip
    {
        /// <summary>
        /// A change to this property or to DeviceSystemStatus triggers the same recomputation.
        /// </summary>
        public static readonly BindableProperty DeviceOnlineStatusProperty = BindableProperty.Create("DeviceOnlineStatus", typeof(DeviceOnlineStatus), typeof(DeviceStatusChip), default(DeviceOnlineStatus), BindingMode.OneWay, propertyChanged: OnRelevantPropertiesChanged);

        public static readonly BindableProperty DeviceSystemStatusProperty = BindableProperty.Create("DeviceSystemStatus", typeof(DeviceSystemStatus), typeof(DeviceStatusChip), default(DeviceSystemStatus), BindingMode.OneWay, propertyChanged: OnRelevantPropertiesChanged);

        /// <summary>
        /// OneWayToSource means the chip writes the value it computes out to its binding, and
        /// changes made by the source are not read back. No change callback is registered here.
        /// </summary>
        public static readonly BindableProperty SystemStatusProperty = BindableProperty.Create("SystemStatus", typeof(DeviceOverviewSystemStatusEnum), typeof(DeviceStatusChip), default(DeviceOverviewSystemStatusEnum), BindingMode.OneWayToSource);

        /// <summary>
        /// Order matters: SetVisibility reads SystemStatus, so it must run after SetSystemStatus
        /// has refreshed it.
        /// </summary>
        private static void OnRelevantPropertiesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DeviceStatusChip)bindable).SetSystemStatus();
            ((DeviceStatusChip)bindable).SetVisibility();
        }

        public DeviceOnlineStatus DeviceOnlineStatus
        {
            get => (DeviceOnlineStatus)GetValue(DeviceOnlineStatusProperty);
            set => SetValue(DeviceOnlineStatusProperty, value);
        }

        public DeviceSystemStatus DeviceSystemStatus
        {
            get => (DeviceSystemStatus)GetValue(DeviceSystemStatusProperty);
            set => SetValue(DeviceSystemStatusProperty, value);
        }

        public DeviceOverviewSystemStatusEnum SystemStatus
        {
            get => (DeviceOverviewSystemStatusEnum)GetValue(SystemStatusProperty);
            set => SetValue(SystemStatusProperty, value);
        }

        public DeviceStatusChip()
        {
            InitializeComponent();
        }

        private void SetSystemStatus()
        {
            switch (DeviceSystemStatus)
            {
                // A pending or required update takes precedence over the online status and reports
                // Updating.
                case DeviceSystemStatus.UpdateAvailable:
                case DeviceSystemStatus.UpdateRequired:
                    SystemStatus = DeviceOverviewSystemStatusEnum.Updating;
                    break;
                default:
                    // This cast maps by underlying numeric value, so each DeviceOnlineStatus
                    // member becomes the DeviceOverviewSystemStatusEnum member with the same
                    // number.
                    SystemStatus = (DeviceOverviewSystemStatusEnum)DeviceOnlineStatus;
                    break;
            }
        }

        /// <summary>
        /// The chip is hidden only when the derived status is Offline.
        /// </summary>
        private void SetVisibility() =>
            StatusChipInstance.IsVisible = SystemStatus != DeviceOverviewSystemStatusEnum.Offline;
    }
}
