/*
 * Code-behind for a wizard step page whose layout comes from compiled XAML.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.SetRights
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetRightsPage : WizardStepPage
	{
		public SetRightsPage()
		{
			// Builds the XAML-declared controls; named elements are null until this runs.
			InitializeComponent();
		}
	}
}
