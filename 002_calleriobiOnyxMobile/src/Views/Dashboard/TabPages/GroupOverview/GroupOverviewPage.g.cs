namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.GroupOverview {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class GroupOverviewPage : global::callerio.biOnyx.Mobile.Common.Pages.BasePage {
        public GroupOverviewPage() {
            this.InitializeComponent();
        }
    }
}
