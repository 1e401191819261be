/*
 * Shows a chip with a localized synchronization message while a device is synchronizing or not
 * synchronized, and hides it in any other state. Both the constructor and each change of the
 * bindable state run UpdateChip, which sets visibility first and then picks the text.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceNotSynchronizedChip : Chip
    {
        public DeviceNotSynchronizedChip()
        {
            InitializeComponent();
            // Applies the starting state at construction, because the change handler runs only
            // when the bound value changes. Without this call the chip would keep its XAML
            // visibility and text.
            UpdateChip();
        }

        // Set bindable property with property-changed handler
        public static readonly BindableProperty CurrentUiSynchronizationStateProperty =
            BindableProperty.Create(
                "CurrentUiSynchronizationState",
                typeof(UiSynchronizationState),
                typeof(DeviceNotSynchronizedChip),
                null,
                propertyChanged: OnCurrentUiSynchronizationStateChanged);

        public UiSynchronizationState CurrentUiSynchronizationState
        {
            get
            {
                return (UiSynchronizationState)GetValue(CurrentUiSynchronizationStateProperty);
            }
            set
            {
                SetValue(CurrentUiSynchronizationStateProperty, value);
            }
        }

        // handle this function call on property changed
        private static void OnCurrentUiSynchronizationStateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as DeviceNotSynchronizedChip)?.UpdateChip();
        }

        private void UpdateChip()
        {
            UpdateVisibility();

            // A hidden chip keeps its previous text, because text is updated only while the chip
            // is shown.
            if (!IsVisible)
            {
                return;
            }

            // Only ActionInProgress and NotSynchronized pass the visibility check above, and they
            // map to the Synchronizing and NotSynchronized translations.
            switch (CurrentUiSynchronizationState)
            {
                case UiSynchronizationState.ActionInProgress:
                    Text = Translations.Synchronizing;
                    break;

                case UiSynchronizationState.NotSynchronized:
                    Text = Translations.NotSynchronized;
                    break;

                default:
                    Text = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Sets visibility to true for the two states that have a message, and any other value
        /// hides the chip.
        /// </summary>
        private void UpdateVisibility()
        {
            switch (CurrentUiSynchronizationState)
            {
                case UiSynchronizationState.ActionInProgress:
                case UiSynchronizationState.NotSynchronized:
                    IsVisible = true;
                    break;

                default:
                    IsVisible = false;
                    break;
            }
        }
    }
}
