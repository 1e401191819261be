/*
 * Code-behind for a XAML page built on TitlebarPage, with no logic of its own beyond loading its
 * markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Signaling
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignalingPage : Common.Pages.TitlebarPage
	{
		public SignalingPage ()
		{
			// Builds the compiled XAML element tree, so named elements stay null until this call
			// runs.
			InitializeComponent ();
		}
	}
}
