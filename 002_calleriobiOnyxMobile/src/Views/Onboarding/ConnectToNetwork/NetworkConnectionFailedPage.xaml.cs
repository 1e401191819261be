/*
 * Code-behind for a XAML-compiled page that inherits TitlebarPage and only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetworkConnectionFailedPage : Common.Pages.TitlebarPage
	{
		public NetworkConnectionFailedPage ()
		{
			// Builds the controls declared in XAML; named elements are null until this runs.
			InitializeComponent ();
		}
	}
}
