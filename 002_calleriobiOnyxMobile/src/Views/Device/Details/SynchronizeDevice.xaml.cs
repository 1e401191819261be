/*
 * A reusable view with a compiled XAML layout that exposes two bindable properties, a command for
 * synchronizing a device and a busy flag, so a host page can bind both from its view model.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Details
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizeDevice : ContentView
    {
        /// <summary>
        /// Registered under the CLR property's name so XAML bindings resolve it; the default is
        /// null until a host binds a command.
        /// </summary>
        public static readonly BindableProperty SynchronizeDeviceCommandProperty =
            BindableProperty.Create(nameof(SynchronizeDeviceCommand),
                typeof(System.Windows.Input.ICommand), typeof(SynchronizeDevice), default(System.Windows.Input.ICommand));

        public System.Windows.Input.ICommand SynchronizeDeviceCommand
        {
            // Goes through GetValue rather than a backing field, so bound values reach the getter.
            get => (System.Windows.Input.ICommand)GetValue(SynchronizeDeviceCommandProperty);
            set => SetValue(SynchronizeDeviceCommandProperty, value);
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy),
                typeof(bool), typeof(SynchronizeDevice), default(bool));

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }


        public SynchronizeDevice()
        {
            // Loads the compiled XAML before the view is used.
            InitializeComponent();
        }
    }
}
