/*
 * Code-behind for a titlebar page whose XAML is compiled at build time and excluded from coverage
 * measurement.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Invitation.ConfirmInvitation
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfirmInvitationPage : TitlebarPage
	{
		public ConfirmInvitationPage()
		{
			// Builds the controls declared in the page's XAML; named elements stay null until this
			// runs.
			this.InitializeComponent();
		}
	}
}
