#pragma warning disable 1591

namespace callerio.biOnyx.Mobile.Views.Onboarding.EnterWifiPassword {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterWifiPasswordPage : callerio.biOnyx.Mobile.Common.Pages.TitlebarPage {
        
        public EnterWifiPasswordPage() {
            InitializeComponent();
        }
        
        protected override void OnDisappearing() {
            base.OnDisappearing();
            this.PasswordEntry.Unfocus();
            this.PasswordEntry.IsVisible = false;
            this.PasswordEntry.IsEnabled = false;
        }
    }
}

#pragma warning restore 1591
