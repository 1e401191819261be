/*
 * Code-behind for a Xamarin.Forms page built on the shared titlebar page; its XAML is compiled at
 * build time and the constructor only loads that markup.
 */
namespace callerio.biOnyx.Mobile.Views.Device.Search {
    using global::Xamarin.Forms.Xaml;


    /// <summary>
    /// A page to search for a existing device
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SearchDeviceForReconnectPage : global::callerio.biOnyx.Mobile.Common.Pages.TitlebarPage {

        public SearchDeviceForReconnectPage() {
            // Builds the controls declared in the page's XAML; named elements stay null until this
            // call runs.
            this.InitializeComponent();
        }
    }
}
