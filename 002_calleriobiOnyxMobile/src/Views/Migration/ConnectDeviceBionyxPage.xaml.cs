/*
 * A Xamarin.Forms page, with its XAML compiled at build time, that derives from TitlebarPage and
 * adds nothing beyond loading its markup.
 */
namespace callerio.biOnyx.Mobile.Views.Migration {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class ConnectDeviceBionyxPage : callerio.biOnyx.Mobile.Common.Pages.TitlebarPage {
        
        public ConnectDeviceBionyxPage() {
            // Builds the controls declared in the XAML, so any named elements stay null until this
            // call runs.
            this.InitializeComponent();
        }
    }
}
