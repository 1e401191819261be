/*
 * Exposes three status texts and an execution flag as bindable properties on the control, and
 * forwards each new value to the matching property of its BusyCard member. Each property is
 * registered with a change callback, and that callback, not the setter, copies the value across.
 * BusyCard must already exist when a callback runs, so the constructor has to finish first.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.DTO.Function.Base;
using callerio.biOnyx.Shared.Models.DTO.Function.Classic.Access;
using callerio.biOnyx.Shared.Models.DTO.Function.DB;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionConfigurationCollectionComponent
    {
        /// <summary>
        /// The default "Busy" is stored on the control, and each callback runs when the stored
        /// value changes. The error and succeeded properties below follow the same pattern.
        /// </summary>
        public static readonly BindableProperty DeviceCommandBusyMessageProperty =
            BindableProperty.Create(
                nameof(DeviceCommandBusyMessage),
                typeof(string),
                typeof(FunctionConfigurationCollectionComponent),
                defaultValue: "Busy",
                propertyChanged: OnDeviceCommandBusyMessageChanged);

        public static readonly BindableProperty DeviceCommandErrorMessageProperty =
            BindableProperty.Create(
                nameof(DeviceCommandErrorMessage),
                typeof(string),
                typeof(FunctionConfigurationCollectionComponent),
                defaultValue: "Error",
                propertyChanged: OnDeviceCommandErrorMessageChanged);

        public static readonly BindableProperty DeviceCommandSucceededMessageProperty =
            BindableProperty.Create(
                nameof(DeviceCommandSucceededMessage),
                typeof(string),
                typeof(FunctionConfigurationCollectionComponent),
                defaultValue: "Succeeded",
                propertyChanged: OnDeviceCommandSucceededMessageChanged);

        /// <summary>
        /// Defaults to true, so execution is allowed until a binding or setter stores false.
        /// </summary>
        public static readonly BindableProperty IsFunctionExecutionAllowedProperty =
            BindableProperty.Create(
                nameof(IsFunctionExecutionAllowed),
                typeof(bool),
                typeof(FunctionConfigurationCollectionComponent),
                defaultValue: true,
                propertyChanged: OnIsFunctionExecutionAllowedChanged);

        /// <summary>
        /// InitializeComponent builds the XAML tree, including BusyCard, which every change
        /// callback dereferences. Bindings applied before this finishes would fail.
        /// </summary>
        public FunctionConfigurationCollectionComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These wrappers are write-only. Reading a value means calling GetValue with the property
        /// field.
        /// </summary>
        public string DeviceCommandBusyMessage
        {
            set => SetValue(DeviceCommandBusyMessageProperty, value);
        }

        public string DeviceCommandErrorMessage
        {
            set => SetValue(DeviceCommandErrorMessageProperty, value);
        }

        public string DeviceCommandSucceededMessage
        {
            set => SetValue(DeviceCommandSucceededMessageProperty, value);
        }

        public bool IsFunctionExecutionAllowed
        {
            set => SetValue(IsFunctionExecutionAllowedProperty, value);
        }

        private static void OnDeviceCommandBusyMessageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var functionCardSetComponent = (FunctionConfigurationCollectionComponent)bindable;
            // A null new value falls back to whatever the property reads back as, and the result
            // goes to BusyCard unchanged. For example, binding "Working" sets
            // BusyCard.FunctionCommandBusyMessage to "Working".
            object realValue = ((string)newValue) ?? (string)bindable.GetValue(DeviceCommandBusyMessageProperty);

            functionCardSetComponent.BusyCard.FunctionCommandBusyMessage = (string)realValue;
        }

        private static void OnDeviceCommandErrorMessageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var functionCardSetComponent = (FunctionConfigurationCollectionComponent)bindable;
            // Same fallback as the busy text, targeting the error message on BusyCard.
            object realValue = ((string)newValue) ?? (string)bindable.GetValue(DeviceCommandErrorMessageProperty);

            functionCardSetComponent.BusyCard.FunctionCommandErrorMessage = (string)realValue;
        }

        private static void OnDeviceCommandSucceededMessageChanged(
            BindableObject bindable,
            object oldValue,
            object newValue)
        {
            var functionCardSetComponent = (FunctionConfigurationCollectionComponent)bindable;
            // Same fallback again, targeting the succeeded message.
            object realValue = ((string)newValue) ?? (string)bindable.GetValue(DeviceCommandSucceededMessageProperty);

            functionCardSetComponent.BusyCard.FunctionCommandSucceededMessage = (string)realValue;
        }

        private static void OnIsFunctionExecutionAllowedChanged(
            BindableObject bindable,
            object oldValue,
            object newValue)
        {
            var functionCardSetComponent = (FunctionConfigurationCollectionComponent)bindable;
            // The value is tried as a nullable bool first, then the stored property value, then
            // true. So only a missing value, never false, turns into true.
            object realValue = ((bool?)newValue) ?? ((bool?)bindable.GetValue(IsFunctionExecutionAllowedProperty)) ??
                               true;

            functionCardSetComponent.BusyCard.IsFunctionExecutionAllowed = (bool)realValue;
            // The flag drives both the card's own execution setting and its enabled state. For
            // example, storing false sets both to false, so the card stops accepting input as well
            // as reporting execution as disallowed.
            functionCardSetComponent.BusyCard.IsEnabled = (bool)realValue;
        }

    }
}
