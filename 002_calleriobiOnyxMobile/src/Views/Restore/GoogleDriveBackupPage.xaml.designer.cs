#pragma warning disable 1591

namespace callerio.biOnyx.Mobile.Views.Restore {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class GoogleDriveBackupPage : global::callerio.biOnyx.Mobile.Common.Pages.TitlebarPage {
        
        public GoogleDriveBackupPage() {
            InitializeComponent();
        }
    }
}

#pragma warning restore 1591
