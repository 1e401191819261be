/*
 * Shows a chip for a device configuration state and hides it whenever the state is Ok. Visibility
 * is set only in the property-changed handler, so the chip keeps its XAML visibility until a state
 * that differs from the current value is assigned.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConfigurationStateComponent : Chip
    {
        public DeviceConfigurationStateComponent()
        {
            InitializeComponent();
        }

        // Set bindable property with property-changed handler
        public static readonly BindableProperty DeviceConfigurationStateProperty =
            BindableProperty.Create(
                "DeviceConfigurationState",
                typeof(DeviceConfigurationStateEnum),
                typeof(DeviceConfigurationStateComponent),
                null,
                propertyChanged: OnDeviceConfigurationStateChanged);

        /// <summary>
        /// Wraps the bindable property so that XAML bindings and code read and write the same
        /// stored value.
        /// </summary>
        public DeviceConfigurationStateEnum DeviceConfigurationState
        {
            get
            {
                return (DeviceConfigurationStateEnum)GetValue(DeviceConfigurationStateProperty);
            }
            set
            {
                SetValue(DeviceConfigurationStateProperty, value);
            }
        }

        // handle this function call on property changed
        private static void OnDeviceConfigurationStateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The pattern check ignores any value that is not the enum. For example, Ok sets
            // IsVisible to false, and any other member sets it to true.
            if (newValue is DeviceConfigurationStateEnum deviceConfigurationStateEnum)
            {
                ((DeviceConfigurationStateComponent)bindable).IsVisible = deviceConfigurationStateEnum != DeviceConfigurationStateEnum.Ok;
            }
        }
    }
}
