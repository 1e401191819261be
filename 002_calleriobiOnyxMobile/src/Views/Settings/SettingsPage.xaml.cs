/*
 * Code-behind for a XAML-compiled page whose constructor only builds its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage
    {
		public SettingsPage ()
		{
			// Creates the controls declared in XAML, so they exist before any use.
			InitializeComponent ();
		}
	}
}
