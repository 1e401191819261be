/*
 * Code-behind for a compiled XAML page whose constructor only builds the markup-defined view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.NotificationCenter.Settings {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsPage : global::callerio.biOnyx.Mobile.Common.Pages.TitlebarPage {
        public NotificationSettingsPage () {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent ();
        }
    }
}
