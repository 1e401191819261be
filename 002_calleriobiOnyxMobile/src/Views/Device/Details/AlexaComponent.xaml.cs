/*
 * Hosts the Alexa settings view. Assigning ViewModel makes that view model the BindingContext, and
 * each switch's Toggled handler forwards to its async view-model method only once the view model
 * reports IsInitialized.
 */
using Prism.Ioc;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Details
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlexaComponent : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Defaults to null, and OnViewModelChanged runs whenever the value changes.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
           BindableProperty.Create(nameof(ViewModel),
                                   typeof(AlexaComponentViewModel),
                                   typeof(AlexaComponent),
                                   null,
                                   propertyChanged: OnViewModelChanged);

        public AlexaComponentViewModel ViewModel
        {
            get => (AlexaComponentViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public AlexaComponent()
        {
            InitializeComponent();
        }

        private static void OnViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null new value leaves the previous BindingContext in place rather than clearing
            // it.
            if (newValue != null)
                ((AlexaComponent)bindable).BindingContext = (AlexaComponentViewModel)newValue;
        }

        private async void ActivateAlexaSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (e == null || BindingContext == null) return;
            // Toggled events raised before the view model is initialized are dropped, so no async
            // call is made for them.
            if (!((AlexaComponentViewModel)BindingContext).IsInitialized) return;

            // ConfigureAwait(true) resumes on the captured context. Being async void, this handler
            // returns nothing a caller could await.
            await ((AlexaComponentViewModel)BindingContext).OnToggleActivateAlexaSwitchAsync().ConfigureAwait(true);
        }

        private async void OpeningViaAlexaSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (e == null || BindingContext == null) return;
            // Same initialization guard as the activate switch.
            if (!((AlexaComponentViewModel)BindingContext).IsInitialized) return;

            await ((AlexaComponentViewModel)BindingContext).OnToggleOpeningViaAlexaSwitchAsync().ConfigureAwait(true);
        }
    }
}
