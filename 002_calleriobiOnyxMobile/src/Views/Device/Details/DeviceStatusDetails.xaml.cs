/*
 * Reusable Xamarin.Forms view that shows a device's online status and a synchronization status
 * text, both supplied through data binding. Each CLR property reads and writes its bindable
 * property's store, and the layout comes from XAML compiled at build time.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class DeviceStatusDetails : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// One-way binding: a value set on the binding source flows into this view, but changes
        /// made here never flow back to the source.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty DeviceOnlineStatusProperty = Xamarin.Forms.BindableProperty.Create("DeviceOnlineStatus", typeof(DeviceOnlineStatus), typeof(DeviceStatusDetails), null, Xamarin.Forms.BindingMode.OneWay);

        /// <summary>
        /// Stays null until a binding or caller assigns text.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty DeviceSynchronizationStatusTextProperty = Xamarin.Forms.BindableProperty.Create("DeviceSynchronizationStatusText", typeof(string), typeof(DeviceStatusDetails), default(string), Xamarin.Forms.BindingMode.OneWay);

        public DeviceOnlineStatus DeviceOnlineStatus
        {
            get => (DeviceOnlineStatus)GetValue(DeviceOnlineStatusProperty);

            set => SetValue(DeviceOnlineStatusProperty, value);
        }
        public string DeviceSynchronizationStatusText
        {
            get => (string)GetValue(DeviceSynchronizationStatusTextProperty);

            set => SetValue(DeviceSynchronizationStatusTextProperty, value);
        }

        public DeviceStatusDetails()
        {
            // Builds the visual tree from the compiled XAML; without this call the markup's
            // elements are never created.
            InitializeComponent();
        }
    }
}
